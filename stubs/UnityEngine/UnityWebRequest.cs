// Stands in for Unity's UnityEngine.Networking (Unity does not run here): UnityWebRequest downloads
// for real, http and file:// URLs, on a thread of its own, with progress, into a DownloadHandlerFile.
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace UnityEngine.Networking
{
    public class UnityWebRequest
    {
        public const string kHttpVerbGET = "GET";
        /// <summary>
        /// Unity's Result also has ProtocolError and DataProcessingError; here an HTTP error
        /// status, which makes GetResponse throw, ends as ConnectionError too.
        /// </summary>
        public enum Result { InProgress, Success, ConnectionError }

        readonly string url, method;
        public DownloadHandlerFile downloadHandler;
        /// <summary>
        /// Unity exposes isDone and downloadProgress as read-only properties; here they are public
        /// fields.
        /// </summary>
        public volatile bool isDone;
        public float downloadProgress;
        public Result result;

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            new Thread(Download) { IsBackground = true }.Start();
            return new UnityWebRequestAsyncOperation { webRequest = this };
        }

        void Download()
        {
            try
            {
                var request = WebRequest.Create(url);
                request.Method = method;
                using (var response = request.GetResponse())
                using (var body = response.GetResponseStream())
                {
                    var buffer = new byte[65536];
                    long done = 0;
                    for (int read; (read = body.Read(buffer, 0, buffer.Length)) > 0; done += read)
                    {
                        downloadHandler.File.Write(buffer, 0, read);
                        downloadProgress = (float)(done + read) / Math.Max(response.ContentLength, done + read);
                    }
                }
                downloadProgress = 1;
                result = Result.Success;
            }
            catch (Exception)
            {
                result = Result.ConnectionError;
            }
            finally
            {
                downloadHandler.File.Close();
                isDone = true;
            }
        }
    }

    public class UnityWebRequestAsyncOperation
    {
        public UnityWebRequest webRequest;
    }

    public class DownloadHandlerFile
    {
        internal readonly FileStream File;
        public DownloadHandlerFile(string path) => File = new FileStream(path, FileMode.Create);
    }
}
