// Stand-in for BestHTTP.HTTPResponse (Best HTTP): status and body of a finished request.
using System.Text;

namespace BestHTTP
{
    public class HTTPResponse
    {
        public int StatusCode { get; private set; }
        public byte[] Data { get; private set; }

        /// <summary>2xx, or 304 Not Modified, as in Best HTTP.</summary>
        public bool IsSuccess { get { return (StatusCode >= 200 && StatusCode < 300) || StatusCode == 304; } }

        private string _dataAsText;
        public string DataAsText
        {
            get
            {
                if (Data == null) return string.Empty;
                if (_dataAsText == null) _dataAsText = Encoding.UTF8.GetString(Data);
                return _dataAsText;
            }
        }

        internal HTTPResponse(int statusCode, byte[] data)
        {
            StatusCode = statusCode;
            Data = data;
        }
    }
}
