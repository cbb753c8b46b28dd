/*
 * Builds the connect message that wraps AuthenticationData, filling its routing fields with fixed
 * defaults in the constructor. Callers need only assign authenticationData, and the other values
 * can still be overwritten before serialization.
 */
using System.Diagnostics.CodeAnalysis;

namespace ZalsaTor.Models.Requests
{
    public class AuthenticationRequest : WebRTCMessageBase
    {
        private AuthenticationData _authenticationData;
        private string _executionEngineGroup;
        private string _ospService;
        private int _version;

        /// <summary>
        /// type is inherited from WebRTCMessageBase. Setting it here makes each new instance a
        /// "connect" message with version 2.
        /// </summary>
        public AuthenticationRequest()
        {
            type = "connect";
            _executionEngineGroup = "agents";
            _ospService = "nodeapi";
            _version = 2;
        }

        public AuthenticationData authenticationData
        {
            get => _authenticationData;
            set => _authenticationData = value;
        }

        public string executionEngineGroup
        {
            get => _executionEngineGroup;
            set => _executionEngineGroup = value;
        }

        public string ospService
        {
            get => _ospService;
            set => _ospService = value;
        }

        public int version
        {
            get => _version;
            set => _version = value;
        }
    }
}
