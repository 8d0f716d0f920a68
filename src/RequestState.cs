using System.IO;
using System.Net;

namespace UltrasoundFlashcards
{
    /// <summary>
    /// Carries a licence activation request and its answer through the asynchronous web calls.
    /// </summary>
    public class RequestState
    {
        public HttpWebRequest Request;
        public Stream RequestStream;
        public HttpWebResponse Response;
        public byte[] data1;
        public byte[] data2;
        public string progress;
        public string ResponseString;
        public string FailureString;
        public bool IsSuccess;
    }
}
