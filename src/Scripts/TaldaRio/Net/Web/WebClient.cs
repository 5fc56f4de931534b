/*
 * Wraps WebClient so that GET requests, urlencoded POSTs, form posts and multipart file uploads
 * run as jobs on an AsyncJobQueue. Each job reports back through a PSWebResponse, and its
 * callbacks run on the main thread through TaskRunner. Each public method only enqueues a worker.
 * The worker stores one-shot headers and a content type in fields that the GetWebRequest override
 * applies and then clears. It then starts the async WebClient call with a completion handler that
 * removes itself, and blocks on an AutoResetEvent until the result reaches the main thread or a
 * retry is queued. Timeouts are retried up to RETRIES attempts in total, whether the request
 * reports them or WaitForRequest forces them through the shared timedOut flag, while file uploads
 * build the multipart body by hand and run synchronously.
 */
using TaldaRio.Extensions;
using TaldaRio.Jobs;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

namespace TaldaRio
{

    public class UploadFileDef
    {
        /// <summary>
        /// Parts without an explicit type are sent with the generic binary content type.
        /// </summary>
        public UploadFileDef()
        {
            //Default
            ContentType = "application/octet-stream";
        }

        public string Name { get; set; }
        public string Filename { get; set; }
        public string ContentType { get; set; }
        /// <summary>
        /// Copied into the request body from its current position; on a retry it is rewound only if
        /// it can seek.
        /// </summary>
        public Stream Stream { get; set; }
    }

    public class PSWebClient : WebClient
    {
        /// <summary>
        /// Counts total attempts, not extra ones. A timeout decrements the count before testing it,
        /// so attempts run with 3, 2 and 1, and the attempt that brings it to 0 is reported as a
        /// failure.
        /// </summary>
        public const int RETRIES = 3;

        static PSWebClient()
        {
            // ServicePointManager is process-wide, so this callback is registered once, when the
            // type is first used, and then applies to every HTTPS request in the process.
            ServicePointManager.ServerCertificateValidationCallback += ValidateRemoteCertificate;
        }

        public class PSWebResponse
        {
            public PSWebResponse(PSWebClient sender, AsyncCompletedEventArgs asyncEventArgs)
            {
                Sender = sender;
                EventArgs = asyncEventArgs;
                // Null EventArgs comes from the multipart upload path, which fills in result,
                // error and status afterwards through the setters.
                if (EventArgs != null)
                {
                    var exception = EventArgs.Error as WebException;
                    if (exception != null)
                    {
                        var errorResponse = exception.Response as HttpWebResponse;
                        // A WebException without an HTTP response, such as a connection failure or
                        // a cancellation, has no status to read, so Gone is used as the failure
                        // code.
                        StatusCode = errorResponse == null ? HttpStatusCode.Gone : errorResponse.StatusCode;
                    }
                    else
                    {
                        // Exceptions of other types keep OK here; the response still counts as an
                        // error because GetError copies their message.
                        StatusCode = HttpStatusCode.OK;
                    }
                }
                else
                {
                    StatusCode = HttpStatusCode.OK;
                }
                // Runs after StatusCode and EventArgs are set because both helpers read them.
                SetError(GetError());
                SetResult(GetResult());
                PSLog.E(CommonLogCategories.HTTP, IsError)(PSLog.Format(CommonLogCategories.HTTP, "Failed to execute WebClient request with error: {0}", Error));
            }

            public PSWebClient Sender { get; private set; }
            public AsyncCompletedEventArgs EventArgs { get; private set; }
            public HttpStatusCode StatusCode { get; private set; }
            public bool IsCancelled
            {
                get { return EventArgs != null && EventArgs.Cancelled; }
            }
            public bool IsError
            {
                // Any one condition suffices, so a cancelled request is an error even when its
                // status is OK.
                get { return IsCancelled || StatusCode != HttpStatusCode.OK || !string.IsNullOrEmpty(Error); }
            }
            public bool IsOk
            {
                get { return !IsError; }
            }

            public string Error { get; private set; }
            public string Result { get; private set; }
            /// <summary>
            /// Never null: it is empty when the body is empty or when FromJSONString returns null.
            /// </summary>
            public Hashtable ResultHash { get; private set; }

            private string GetResult()
            {
                // Reading Result on completion args that carry an error or a cancellation throws,
                // so the body is taken only from successful completions.
                if (EventArgs != null && EventArgs.Error == null && !EventArgs.Cancelled)
                {
                    var downloadEventArgs = EventArgs as DownloadStringCompletedEventArgs;
                    if (downloadEventArgs != null)
                    {
                        return downloadEventArgs.Result;
                    }
                    var uploadStringEventArgs = EventArgs as UploadStringCompletedEventArgs;
                    if (uploadStringEventArgs != null)
                    {
                        return uploadStringEventArgs.Result;
                    }
                    var uploadDataEventArgs = EventArgs as UploadDataCompletedEventArgs;
                    if (uploadDataEventArgs != null)
                    {
                        // Byte bodies from UploadData and UploadValues are decoded as UTF-8
                        // whatever charset the response declares.
                        return uploadDataEventArgs.Result == null ?
                            null :
                            System.Text.Encoding.UTF8.GetString(uploadDataEventArgs.Result);
                    }
                    var uploadValuesEventArgs = EventArgs as UploadValuesCompletedEventArgs;
                    if (uploadValuesEventArgs != null)
                    {
                        return uploadValuesEventArgs.Result == null ?
                            null :
                            System.Text.Encoding.UTF8.GetString(uploadValuesEventArgs.Result);
                    }
                }
                // Also reached for unrecognised args types and for the null args of the upload
                // path.
                return null;
            }
            private string GetError()
            {
                // Checked first so that a cancelled request reports this text rather than the
                // message of any exception that comes with it.
                if (IsCancelled)
                {
                    return "User cancelled";
                }
                if (EventArgs != null && EventArgs.Error != null)
                {
                    return EventArgs.Error.Message;
                }
                return null;
            }

            /// <summary>
            /// The setters return the instance so the upload path can chain them.
            /// </summary>
            public PSWebResponse SetError(string error)
            {
                Error = error;
                return this;
            }
            public PSWebResponse SetResult(string result)
            {
                Result = result;
                ResultHash = !string.IsNullOrEmpty(Result) ?
                    (Result.FromJSONString() ?? new Hashtable()) :
                    new Hashtable();
                return this;
            }
            public PSWebResponse SetStatusCode(HttpStatusCode code)
            {
                StatusCode = code;
                return this;
            }
        }

        private Dictionary<string, string> nextHeaders;
        private string nextContentType;
        private AsyncJobQueue jobQueue;
        /// <summary>
        /// Set only by WaitForRequest while a forced cancel is in flight, and read by completion
        /// handlers on another thread, hence volatile; it marks that cancel as a timeout to retry
        /// rather than a user cancel.
        /// </summary>
        private volatile bool timedOut;

        public PSWebClient(CookieContainer container = null, bool autoRedirect = true, float timeout = -1, AsyncJobQueue queue = null)
        {
            // Seconds. Zero or negative means no limit and is normalised to -1, so later checks
            // only test Timeout > 0.
            Timeout = timeout > 0f ? timeout : -1f;
            CookieContainer = container ?? new CookieContainer();
            AutoRedirect = autoRedirect;
            jobQueue = queue ?? new AsyncJobQueue();
        }

        public float Timeout { get; private set; }
        public CookieContainer CookieContainer { get; private set; }
        public bool AutoRedirect { get; set; }

        public Action<HttpWebRequest> Setup { get; set; }
        public Action<PSWebResponse> PostRequest { get; set; }

        /// <summary>
        /// WebClient calls this for each request it makes, and UploadFilesWorker also calls it
        /// directly, so both paths get the same headers, timeout, cookies and redirect setting.
        /// </summary>
        protected override WebRequest GetWebRequest(Uri uri)
        {
            var request = base.GetWebRequest(uri);
            if (nextHeaders != null)
            {
                foreach (var header in nextHeaders)
                {
                    request.Headers.Add(header.Key, header.Value);
                }
                // Cleared after use so headers meant for one request are not added to the next.
                nextHeaders = null;
            }
            if (!string.IsNullOrEmpty(nextContentType))
            {
                request.ContentType = nextContentType;
                nextContentType = null;
            }
            var httpRequest = request as HttpWebRequest;
            if (httpRequest != null)
            {
                if (Timeout > 0)
                {
                    // Converts seconds to milliseconds, so 2.5 becomes 2500. This limit bounds
                    // synchronous calls such as the multipart upload, while async calls rely on
                    // WaitForRequest.
                    httpRequest.Timeout = (int) TimeSpan.FromSeconds(Timeout).TotalMilliseconds;
                }
                // One shared container keeps cookies set by earlier responses for later requests,
                // and it is what SerializeCookie can persist.
                httpRequest.CookieContainer = CookieContainer;
                httpRequest.AllowAutoRedirect = AutoRedirect;
                if (Setup != null)
                {
                    // Runs last, so it can override anything set above.
                    Setup(httpRequest);
                }
            }
            return request;
        }

        /// <summary>
        /// Pair with DeserializeCookie, which reads the same DataContract form back.
        /// </summary>
        public static void SerializeCookie(CookieContainer container, Stream stream)
        {
            var serializer = new DataContractSerializer(typeof(CookieContainer));
            serializer.WriteObject(stream, container);
        }

        public static CookieContainer DeserializeCookie(Stream stream)
        {
            var serializer = new DataContractSerializer(typeof(CookieContainer));
            return (CookieContainer)serializer.ReadObject(stream);
        }

        public void StopAsyncJobs()
        {
            // Cancels the queued jobs first and then the request in flight. That request reaches
            // its handler cancelled with timedOut false, so it is reported as "User cancelled"
            // rather than retried.
            jobQueue.CancelJobs();
            CancelAsync();
        }

        private void OnRequestComplete(AutoResetEvent waitHandle,
            AsyncCompletedEventArgs args, Action<PSWebResponse> onFinished)
        {
            try
            {
                // Built on the completion thread; only the callbacks move to the main thread.
                var webResponse = new PSWebResponse(this, args);
                TaskRunner.QueueOnMainThread(() =>
                {
                    try
                    {
                        if (PostRequest != null)
                        {
                            PostRequest(webResponse);
                        }
                        onFinished(webResponse);
                    }
                    finally
                    {
                        // In finally so the worker blocked in WaitForRequest is released even if a
                        // callback throws. The worker therefore stays blocked until the main
                        // thread has run both callbacks.
                        waitHandle.Set();
                    }
                });
            }
            catch (Exception e)
            {
                PSLog.E(CommonLogCategories.Core)(PSLog.Format(CommonLogCategories.Core, "WebClient failed to complete request: {0}", e));
                // Without this the worker blocked on the handle would never be released.
                waitHandle.Set();
            }
        }

        // HttpWebRequest.Timeout does not apply to async requests: one that outlasts Timeout is cancelled as timed out
        private void WaitForRequest(AutoResetEvent waitHandle)
        {
            // True means a handler set the handle in time, either after the callbacks ran or after
            // queueing a retry.
            if (Timeout > 0 ? waitHandle.WaitOne(TimeSpan.FromSeconds(Timeout)) : waitHandle.WaitOne())
            {
                return;
            }
            // The flag is set before cancelling, so the handler, which runs after CancelAsync,
            // treats the cancel as a timeout.
            timedOut = true;
            CancelAsync();
            // Waits without limit for the handler to queue a retry or deliver the result, and only
            // then clears the flag so it cannot carry over to the next request.
            waitHandle.WaitOne();
            timedOut = false;
        }

        /// <summary>
        /// Runs as a queue job: it sets the one-shot headers, starts DownloadStringAsync and blocks
        /// in WaitForRequest until its handler releases it.
        /// </summary>
        private void GetWorker(string url, Action<PSWebResponse> onFinished, Dictionary<string, string> headers = null, int retries = RETRIES)
        {
            //Expected to work on background thread
            var waitHandle = new AutoResetEvent(false);
            nextHeaders = headers;
            DownloadStringCompletedEventHandler onComplete = null;
            // Declared before assignment so the delegate can refer to itself. The client's
            // completion events are shared by all requests, so a handler left attached would also
            // fire for later ones.
            onComplete = delegate (object sender, DownloadStringCompletedEventArgs args)
            {
                //Remove event listener
                DownloadStringCompleted -= onComplete;
                var exception = args.Error as WebException;
                // Both a request-level timeout and a cancel forced by WaitForRequest lead to a
                // retry; other failures go straight to the callbacks.
                if (exception != null && (exception.Status == WebExceptionStatus.Timeout || timedOut))
                {
                    //Forward progress if we timeout
                    if (--retries > 0)
                    {
                        // The retry goes to the back of the queue with the decremented count, and
                        // the handle is set so this job returns without calling onFinished.
                        jobQueue.Enqueue(() => GetWorker(url, onFinished, headers, retries));
                        waitHandle.Set();
                        return;
                    }
                }
                //Forward progress
                OnRequestComplete(waitHandle, args, onFinished);
            };
            DownloadStringCompleted += onComplete;
            //Move along!
            PSLog.D(CommonLogCategories.HTTPVerbose)(PSLog.Format(CommonLogCategories.HTTPVerbose, "GET request url:{0}", () => new object[] { url }));
            DownloadStringAsync(new Uri(url));
            WaitForRequest(waitHandle);
        }

        public void Get(string url, Action<PSWebResponse> onFinished, Dictionary<string, string> headers = null)
        {
            // Returns at once; onFinished is called later on the main thread.
            jobQueue.Enqueue(() => GetWorker(url, onFinished, headers));
        }

        public void Post(string url, Dictionary<string, string> data, Action<PSWebResponse> onFinished, Dictionary<string, string> headers = null)
        {
            // ToPostBody turns the dictionary into a body string, which is sent through the string
            // overload below.
            Post(url, data.ToPostBody(), onFinished, headers);
        }

        private void PostWorker(string url, string data, Action<PSWebResponse> onFinished, Dictionary<string, string> headers = null, int retries = RETRIES)
        {
            var waitHandle = new AutoResetEvent(false);
            nextHeaders = headers;
            // The body string is sent unchanged, so it has to be in urlencoded form already to
            // match this type.
            nextContentType = "application/x-www-form-urlencoded";
            UploadStringCompletedEventHandler onComplete = null;
            onComplete = delegate (object sender, UploadStringCompletedEventArgs args)
            {
                //Remove event listener
                UploadStringCompleted -= onComplete;
                var exception = args.Error as WebException;
                if (exception != null && (exception.Status == WebExceptionStatus.Timeout || timedOut))
                {
                    //Forward progress if we timeout
                    if (--retries > 0)
                    {
                        // Same retry rule as GetWorker: data and headers are resent unchanged with
                        // the decremented count.
                        jobQueue.Enqueue(() => PostWorker(url, data, onFinished, headers, retries));
                        waitHandle.Set();
                        return;
                    }
                }
                //Forward progress
                OnRequestComplete(waitHandle, args, onFinished);
            };
            UploadStringCompleted += onComplete;
            PSLog.D(CommonLogCategories.HTTPVerbose)(PSLog.Format(CommonLogCategories.HTTPVerbose, "POST request url:{0} body:{1}", () => new object[] { url, data }));
            UploadStringAsync(new Uri(url), data);
            WaitForRequest(waitHandle);
        }

        public void Post(string url, string data, Action<PSWebResponse> onFinished, Dictionary<string, string> headers = null)
        {
            jobQueue.Enqueue(() => PostWorker(url, data, onFinished, headers));
        }

        private void SendFormWorker(string url, Dictionary<string, string> formData, Action<PSWebResponse> onFinished, Dictionary<string, string> headers = null, int retries = RETRIES)
        {
            //Expected to work on background thread
            var waitHandle = new AutoResetEvent(false);
            nextHeaders = headers;
            // A null dictionary sends an empty form.
            var form = new NameValueCollection();
            if (formData != null)
            {
                foreach (var kp in formData)
                {
                    form.Add(kp.Key, kp.Value);
                }
            }
            UploadValuesCompletedEventHandler onComplete = null;
            onComplete = delegate (object sender, UploadValuesCompletedEventArgs args)
            {
                //Remove event listener
                UploadValuesCompleted -= onComplete;
                var exception = args.Error as WebException;
                if (exception != null && (exception.Status == WebExceptionStatus.Timeout || timedOut))
                {
                    //Forward progress if we timeout
                    if (--retries > 0)
                    {
                        jobQueue.Enqueue(() => SendFormWorker(url, formData, onFinished, headers, retries));
                        waitHandle.Set();
                        return;
                    }
                }
                //Forward progress
                OnRequestComplete(waitHandle, args, onFinished);
            };
            UploadValuesCompleted += onComplete;
            //Move along!
            PSLog.D(CommonLogCategories.HTTPVerbose)(PSLog.Format(CommonLogCategories.HTTPVerbose, "FORM request url:{0} body:{1}", () => new object[] { url, formData == null ? "none" : formData.ToPostBody() }));
            UploadValuesAsync(new Uri(url), form);
            WaitForRequest(waitHandle);
        }

        public void SendForm(string url, Dictionary<string, string> formData, Action<PSWebResponse> onFinished, Dictionary<string, string> headers = null)
        {
            jobQueue.Enqueue(() => SendFormWorker(url, formData, onFinished, headers));
        }

        /// <summary>
        /// Unlike the other workers, this runs synchronously on the job thread through
        /// GetRequestStream and GetResponse. It uses no handle, completion events or timedOut flag,
        /// so only the request's own Timeout bounds it.
        /// </summary>
        private void UploadFilesWorker(string url, List<UploadFileDef> files, Dictionary<string, string> formData, Action<PSWebResponse> onFinished, Dictionary<string, string> headers = null, int retries = RETRIES)
        {
            //Expected to work on background thread
            PSWebResponse webResponse = null;
            try
            {
                nextHeaders = headers;
                // Calls the override directly, so the one-shot headers, cookies, timeout and Setup
                // apply here too.
                WebRequest request = GetWebRequest(new Uri(url));
                request.Method = "POST";
                // The clock ticks in hex give each request its own boundary. The header declares
                // it bare, and the body lines prefix it with two dashes.
                var boundary = String.Format("---------------------------{0}", DateTime.Now.Ticks.ToString("x", CultureInfo.InvariantCulture));
                request.ContentType = String.Format("multipart/form-data; boundary={0}", boundary);
                boundary = String.Format("--{0}", boundary);
                using (var stream = request.GetRequestStream())
                {
                    // Each plain field is written as a boundary line, then a disposition line and
                    // a blank line, then the UTF-8 value.
                    foreach (var kp in formData)
                    {
                        var formItem = Encoding.ASCII.GetBytes(boundary + Environment.NewLine);
                        stream.Write(formItem, 0, formItem.Length);
                        formItem = Encoding.ASCII.GetBytes(String.Format("Content-Disposition: form-data; name=\"{0}\"{1}{1}", kp.Key, Environment.NewLine));
                        stream.Write(formItem, 0, formItem.Length);
                        formItem = Encoding.UTF8.GetBytes(kp.Value + Environment.NewLine);
                        stream.Write(formItem, 0, formItem.Length);
                    }
                    // File parts add filename and Content-Type headers before the raw stream
                    // bytes.
                    foreach (var fileDef in files)
                    {
                        var formItem = Encoding.ASCII.GetBytes(boundary + Environment.NewLine);
                        stream.Write(formItem, 0, formItem.Length);
                        formItem = Encoding.UTF8.GetBytes(string.Format("Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"{2}",
                            fileDef.Name, fileDef.Filename, Environment.NewLine));
                        stream.Write(formItem, 0, formItem.Length);
                        formItem = Encoding.ASCII.GetBytes(String.Format("Content-Type: {0}{1}{1}", fileDef.ContentType, Environment.NewLine));
                        stream.Write(formItem, 0, formItem.Length);

                        // On a retry, when retries is below RETRIES, the stream read by the
                        // earlier attempt is rewound; a stream that cannot seek is copied from
                        // where it stopped.
                        if (retries < RETRIES && fileDef.Stream.CanSeek) fileDef.Stream.Position = 0;
                        Utils.CopyTo(fileDef.Stream, stream);

                        formItem = Encoding.ASCII.GetBytes(Environment.NewLine);
                        stream.Write(formItem, 0, formItem.Length);
                    }
                    // The closing boundary carries two trailing dashes to end the body.
                    var footer = Encoding.ASCII.GetBytes(boundary + "--");
                    stream.Write(footer, 0, footer.Length);
                }
                try
                {
                    using (var response = request.GetResponse())
                    {
                        using (var stream = response.GetResponseStream())
                        {
                            using (var memStream = new MemoryStream())
                            {
                                Utils.CopyTo(stream, memStream);
                                webResponse = new PSWebResponse(this, null);
                                webResponse.SetResult(Encoding.UTF8.GetString(memStream.ToArray()));
                                webResponse.SetStatusCode(HttpStatusCode.OK);
                            }
                        }
                    }
                }
                catch (WebException we)
                {
                    // Only a request-level timeout is retried here. This job returns without a
                    // callback, and the new job resends the whole body.
                    if (we.Status == WebExceptionStatus.Timeout)
                    {
                        //Forward progress if we timeout
                        if (--retries > 0)
                        {
                            jobQueue.Enqueue(() => UploadFilesWorker(url, files, formData, onFinished, headers, retries));
                            return;
                        }
                    }
                    webResponse = new PSWebResponse(this, null);
                    webResponse.SetError(we.Message);

                    // Get the status code if we can (this is pretty obtuse, but see http://msdn.microsoft.com/en-us/library/system.net.webexceptionstatus.aspx)
                    if (we.Status == WebExceptionStatus.ProtocolError)
                    {
                        var response = we.Response as HttpWebResponse;
                        // ProtocolError means the server answered, so its real status is kept; any
                        // other failure becomes Gone.
                        webResponse.SetStatusCode(response == null ? HttpStatusCode.Gone : response.StatusCode);
                    }
                    else
                    {
                        webResponse.SetStatusCode(HttpStatusCode.Gone);
                    }
                }
            }
            catch (Exception e)
            {
                // Any other exception, including one raised while writing the body, produces a
                // response with no Sender.
                webResponse = new PSWebResponse(null, null).SetError(e.Message).SetStatusCode(HttpStatusCode.Gone);
            }
            // No handle is involved here, so the job finishes as soon as the callbacks are queued.
            TaskRunner.QueueOnMainThread(() =>
            {
                if (PostRequest != null)
                {
                    PostRequest(webResponse);
                }
                onFinished(webResponse);
            });
        }

        public void UploadFiles(string url, List<UploadFileDef> files, Dictionary<string, string> formData, Action<PSWebResponse> onFinished, Dictionary<string, string> headers = null)
        {
            jobQueue.Enqueue(() => UploadFilesWorker(url, files, formData, onFinished, headers));
        }

        private static bool ValidateRemoteCertificate(object sender, X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            // Accepts a certificate only when the platform reports no chain, name or availability
            // errors.
            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }
    }
}
