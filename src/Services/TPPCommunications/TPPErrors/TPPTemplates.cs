namespace ZalsaTor.Services.TPPCommunications.TPPErrors
{
    /// <summary>
    /// Provides template strings for constructing TPP SystmOne API XML requests and responses.
    /// </summary>
    /// <remarks>
    /// All templates are for testing purposes only and contain sample values for
    /// device ID, patient details, and other placeholders.
    /// </remarks>
    public static class TPPTemplates
    {
        /// <summary>
        /// Template for SystmOne PatientSearch responses, used for testing.
        /// </summary>
        /// <remarks>
        /// This is a mock SystmOne response to a PatientSearch request, extracted from TPP SystmOne API XML Structure document.
        /// </remarks>
        public const string PatientSearch = @"<ClientIntegrationResponse><DeviceID>392752167bd7f69b</DeviceID><RequestUID>DB0163A0-B34A-11E3-A459-010000004280</RequestUID><Function>PatientSearch</Function><FunctionVersion>1.0</FunctionVersion><ResponseUID>E1AE86B0-B34A-11E3-9FEC-010000001020</ResponseUID><Response><Result><Identity><PseudoNumber>0001980947</PseudoNumber><StrategicReportingIdentifier>88110</StrategicReportingIdentifier></Identity><FirstName>Sam</FirstName><Surname>Carter</Surname><DateOfBirth>1929-09-01</DateOfBirth><Sex>M</Sex><Telephone></Telephone><Address><HouseName>The Health Centre</HouseName><HouseNumber>13</HouseNumber><Road>Example Road</Road><Locality>Sampleford</Locality><Town>Leeds</Town><County>West Yorkshire</County><Postcode>ZZ99 9ZZ</Postcode></Address></Result></Response></ClientIntegrationResponse>";

        /// <summary>
        /// Template for SystmOne GetPatientRecord responses.
        /// </summary>
        /// <remarks>
        /// This is a mock SystmOne response to a GetPatientRecord request, extracted from the "01. Step by step guide.pdf" from the SystmOne CIA.
        /// Identity, pseudoNumber and strategicReportingIdenditifer are dynamically set during runtime.
        /// </remarks>
        public const string PatientRecord = @"<ClientIntegrationResponse><DeviceID>392752167bd7f69b</DeviceID><RequestUID>AACB44C0-B35F-11E3-A459-010000004280</RequestUID><Function>GetPatientRecord</Function><FunctionVersion>1.0</FunctionVersion><ResponseUID>AD01ACC0-B35F-11E3-AE33-010000004608</ResponseUID><Response><Identity><GARRADEXNumber>7835438275</GARRADEXNumber><StrategicReportingIdentifier>8484556</StrategicReportingIdentifier></Identity><Demographics><Title>Mrs</Title><FirstName>Mary</FirstName><MiddleNames></MiddleNames><Surname>Brook</Surname><KnownAs></KnownAs><DateOfBirth>1933-01-01</DateOfBirth><Sex>F</Sex><MaritalStatus><Code Scheme=""CTV3"" Code=""XE0oZ"" Term=""Single person""></Code></MaritalStatus><Ethnicity><Code Scheme=""CTV3"" Code=""XaFwD"" Term=""White British""></Code></Ethnicity><MainLanguage><Code Scheme=""CTV3"" Code=""XaG5t"" Term=""Main spoken language English""></Code></MainLanguage><EnglishSpeaker>Yes</EnglishSpeaker><Address><HouseName></HouseName><HouseNumber>425</HouseNumber><Road>Sample Street</Road><Locality>Testwick</Locality><Town>Leeds</Town><County>Yorkshire</County><Postcode>ZZ99 9ZZ</Postcode></Address><HomeTelephone>01632960001</HomeTelephone><WorkTelephone>01632960002</WorkTelephone><MobileTelephone>07700900001</MobileTelephone><AlternateTelephone></AlternateTelephone><EmailAddress></EmailAddress><SMSConsent></SMSConsent><UsualGPUserName>gpuser01</UsualGPUserName><CareStartDate>1990-10-29</CareStartDate><RegistrationType>GMS</RegistrationType></Demographics><Clinical><Event DateTime=""2014-03-26T09:06:50"" UserName=""chale1234"" DoneBy=""Chris Hale"" DoneAt=""Surgery"" Software=""Client Integration Software"" LinkedReferralUID=""6510300000000000"" EventUID=""b95ee04200000000""></Event><Event DateTime=""2017-12-19T12:45:12.0Z"" UserName=""pgreen5678"" DoneBy=""GREEN, Pat ('Other' Community Health Service)"" DoneAt=""Surgery"" EventUID=""3c891fb900000000""><DrugSensitivity><Type>Ingredient</Type><Ingredient Scheme=""Multilex"" IngredientID=""1"" Name=""None known"" Details=""LATEX FOAM -
ADHESIVE""/></DrugSensitivity></Event></Clinical><NonClinical><Appointment><DateTime>2014-03-26T14:55:00</DateTime><Duration>10.0</Duration><Clinician>HALE, Chris</Clinician><UserName>chale1234</UserName><Site>The Real Surgery</Site><ClinicType>Session</ClinicType><AppointmentUID>6510300000000000</AppointmentUID><Status>Booked</Status></Appointment></NonClinical><RecordState>Open</RecordState></Response></ClientIntegrationResponse>";

        /// <summary>
        /// Template for SystmOne IsPatientRetrieved responses, used for testing.
        /// </summary>
        /// <remarks>
        /// This is a mock SystmOne response to an IsPatientRetrieved request, extracted from the "01. Step by step guide.pdf" from the SystmOne CIA.
        /// </remarks>
        public const string IsPatientRetrieved = @"<ClientIntegrationResponse><DeviceID>0a3b2ed06537a063</DeviceID><RequestUID>24EB1BF0-DC27-11E3-9721-010000008322</RequestUID><Function>IsPatientRetrieved</Function><FunctionVersion>1.0</FunctionVersion><ResponseUID>25BC9CC0-DC27-11E3-A451-01000000010A</ResponseUID><Response><IsPatientRetrieved>true</IsPatientRetrieved></Response></ClientIntegrationResponse>";

        /// <summary>
        /// SystmOne error response template, used for testing.
        /// </summary>
        public const string errorResponse = @"<ClientIntegrationResponse><DeviceID>392752167bd7f69b</DeviceID><RequestUID>9033DD40-B33A-11E3-A459-010000004280</RequestUID><Function>PatientSearch</Function><FunctionVersion>1.0</FunctionVersion><ResponseUID>90BDF4D0-B33A-11E3-9804-010000005129</ResponseUID><Response><ErrorMessage>At least two search parameters must be specified</ErrorMessage><PermanentError>true</PermanentError></Response></ClientIntegrationResponse>";
        
        /// <summary>
        /// Test sample of a GetCurrentActivity response, showing the activity path and the current
        /// drug selection for one patient identity.
        /// </summary>
        public const string currentActivity = @"<ClientIntegrationResponse><DeviceID>392752167bd7f69b</DeviceID><RequestUID>1807F6D0-B344-11E3-A459-010000004280</RequestUID><Function>GetCurrentActivity</Function><FunctionVersion>1.0</FunctionVersion><ResponseUID>18A76B20-B344-11E3-8FBA-01000000C200</ResponseUID><Response><Identity><GARRADEXNumber>7737976078</GARRADEXNumber><StrategicReportingIdentifier>665584</StrategicReportingIdentifier></Identity><Activity>Patient Actions</Activity><Activity>Prescribing</Activity><Activity>New Acute</Activity><Activity>Record Acute Medication</Activity><CurrentSelection><Drug Scheme=""Multilex"" ProductID=""1004531"" Name=""Paracetamol 500mg soluble tablets""></Drug></CurrentSelection></Response></ClientIntegrationResponse>";
    }
}
