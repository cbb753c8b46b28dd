/*
 * Holds the outcome of a TPP Web Services call as three settable values: whether it is an error,
 * the error text, and whether that error is permanent.
 */
namespace ZalsaTor.Services.TPPCommunications
{
    // This class used to process error response sent by TPP Web Services

    public class TPPErrorResponse
    {
        private bool _isError;
        private string _Error;
        private bool _isPermanent;

        /// <summary>
        /// A new instance reports no error and not permanent, and its error text stays null until
        /// set.
        /// </summary>
        public TPPErrorResponse () {
            isError = false;
        }

        public bool isError
        {
            get { return _isError; }
            set { _isError = value; }
        }

        public string error
        {
            get { return _Error; }
            set { _Error = value; }
        }

        public bool isPermanent 
        {
            get { return _isPermanent; }
            set { _isPermanent = value; }
        }
    }
}
