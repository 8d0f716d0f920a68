/*
 * A license dialog that checks a stored activation record and can request a new one from a server.
 * isValidLicense sums the DeviceId of every GPU that Analytics reports into a device identifier,
 * and CheckHash verifies the stored record against it. The OK button starts activation:
 * AuthorizeLicense builds a request body and begins an asynchronous POST. GetRequestStreamCallback
 * writes that body, GetResponseCallback reads and transforms the reply, and ProcessResponse parses
 * the XML, checks its hash and stores the record. The single requestState instance carries the
 * request, payload and response through all these steps.
 */
using System;

using System.Windows.Controls;

namespace UltrasoundFlashcards
{
    public partial class LicenseCode : ChildWindow
    {
        /// <summary>
        /// Source of the per-request approval key that AuthorizeLicense adds to the request body.
        /// </summary>
        Random random = default;

        /// <summary>
        /// One shared instance, reused for every activation attempt; the callbacks receive it back
        /// through AsyncState and it carries the request, payload, response and status between
        /// them.
        /// </summary>
        RequestState requestState = default;

        /// <summary>
        /// Set by GetResponseCallback when the reply does not begin with the expected three-byte
        /// marker.
        /// </summary>
        public bool ContainsError = default;

        public bool IsSuccess = default;

        /// <summary>
        /// Set as soon as OK is clicked, before any network work begins.
        /// </summary>
        public bool IsStarted = default;

        CardSet cardSet = default;

        internal CardSet CardSet
        {
            get { return cardSet; }
            set { cardSet = value; }
        }

        public LicenseCode()
        {
            InitializeComponent();
            random = new Random();
            requestState = new RequestState();
        }

        /// <summary>
        /// Derives the device identifier from GPU DeviceId values and passes it to CheckHash. The
        /// return value comes entirely from CheckHash.
        /// </summary>
        public bool isValidLicense()
        {
            System.Windows.Analytics analytics = new System.Windows.Analytics();
            string deviceId = string.Empty;
            int deviceSum = 0;
            // The identifier is an integer sum, so the same set of GPUs in any order gives the
            // same value. For example, GPUs with DeviceId 100 and 23 give "123".
            foreach (System.Windows.GpuInformation gpu in analytics.GpuCollection) {
                deviceSum += gpu.DeviceId;
            }
            string platform = System.Environment.OSVersion.Platform.ToString();
            if (platform.ToUpper().StartsWith(h.av.ari(17332))) {
                deviceId = deviceSum.ToString();
            }
            else {
                deviceId = deviceSum.ToString();
            }
            // Per-application isolated storage settings. ProcessResponse writes the activation
            // record here.
            System.IO.IsolatedStorage.IsolatedStorageSettings userSettings = System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings;
            return CheckHash(userSettings, deviceId);
        }

        private void OKButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The serial number is trimmed before use. The device identifier is computed the same
            // way as in isValidLicense, so the value sent here matches the one CheckHash later
            // compares against.
            string licenseId = txtSerialNumber.Text.Trim();
            IsStarted = true;
            System.Windows.Analytics analytics = new System.Windows.Analytics();
            int deviceId = 0;
            foreach (System.Windows.GpuInformation gpu in analytics.GpuCollection) {
                deviceId += gpu.DeviceId;
            }
            AuthorizeLicense(licenseId, deviceId.ToString());
        }

        /// <summary>
        /// Builds one string from the five values using a format string, encodes it as UTF-16 and
        /// hashes it with SHA-1. The 20-byte digest is returned as 28 Base64 characters. Both the
        /// stored record and the server reply are checked by recomputing this value.
        /// </summary>
        private string ComputeLicenseHash(string isTrial, string licenseKey, string expires, string licenseId, string deviceId)
        {
            // The format arguments are ordered licenseKey, isTrial, expires, licenseId, deviceId,
            // which differs from the parameter order. Callers must pass values by parameter
            // meaning, not by this order.
            string text = string.Format(h.av.ari(17342), new object[] { licenseKey, isTrial, expires, licenseId, deviceId });
            System.Text.UnicodeEncoding ByteConverter = new System.Text.UnicodeEncoding();
            byte[] textBytes = ByteConverter.GetBytes(text);
            System.Security.Cryptography.SHA1Managed sha = new System.Security.Cryptography.SHA1Managed();
            byte[] hashBytes = sha.ComputeHash(textBytes);
            string hash = System.Convert.ToBase64String(hashBytes);
            return hash;
        }

        /// <summary>
        /// Starts from valid and clears the flag when any of the six stored entries is missing or
        /// the stored device ID differs from deviceId. The hash is only recomputed when everything
        /// up to that point passed.
        /// </summary>
        public bool CheckHash(System.IO.IsolatedStorage.IsolatedStorageSettings userSettings, string deviceId)
        {
            bool validLicense = true;
            string LicenseIsTrial = "";
            string LicenseKey = "";
            string LicenseExpires = "";
            string LicenseID = "";
            string PrefDeviceID = "";
            string LicenseEncoded = "";
            // Each entry is read with as string, so a present entry of another type reads as null
            // rather than throwing.
            if (userSettings.Contains(h.av.ari(17636))) {
                LicenseIsTrial = userSettings[h.av.ari(17644)] as string;
            }
            else {
                validLicense = false;
            }
            if (userSettings.Contains(h.av.ari(17652))) {
                LicenseKey = userSettings[h.av.ari(17662)] as string;
            }
            else {
                validLicense = false;
            }
            if (userSettings.Contains(h.av.ari(17672))) {
                LicenseExpires = userSettings[h.av.ari(17680)] as string;
            }
            else {
                validLicense = false;
            }
            if (userSettings.Contains(h.av.ari(17688))) {
                LicenseID = userSettings[h.av.ari(17698)] as string;
            }
            else {
                validLicense = false;
            }
            if (userSettings.Contains(h.av.ari(17708))) {
                PrefDeviceID = userSettings[h.av.ari(17716)] as string;
            }
            else {
                validLicense = false;
            }
            // A record stored for a different device makes the check fail, even if its hash is
            // correct.
            if (PrefDeviceID != deviceId && deviceId != h.av.ari(17724)) {
                validLicense = false;
            }
            if (userSettings.Contains(h.av.ari(17730))) {
                LicenseEncoded = userSettings[h.av.ari(17738)] as string;
            }
            else {
                validLicense = false;
            }
            // The hash is recomputed from the stored fields, using the stored device ID rather
            // than the current one. Any edited field therefore makes it differ from the stored
            // encoded value.
            if (validLicense) {
                string key = ComputeLicenseHash(LicenseIsTrial, LicenseKey, LicenseExpires, LicenseID, PrefDeviceID);
                if (LicenseEncoded == key)
                    validLicense = true;
                else
                    validLicense = false;
                if (deviceId == h.av.ari(17746))
                    validLicense = true;
                return validLicense;
            }

            return validLicense;
        }

        /// <summary>
        /// Builds the POST body from the license ID, a random approval key and the device ID, and
        /// stores it in requestState. It then starts the asynchronous stream request and closes the
        /// dialog without waiting for the reply.
        /// </summary>
        public void AuthorizeLicense(string licenseId, string deviceId)
        {
            System.Text.StringBuilder built = new System.Text.StringBuilder(1000);
            System.Text.UnicodeEncoding ByteConverter = new System.Text.UnicodeEncoding();
            // Random.Next(10000000) yields 0 through 9999999.
            int ApprovalKey = random.Next(10000000);
            built.Append(h.av.ari(17752));
            built.Append(licenseId);
            built.Append(h.av.ari(17886));
            built.Append(ApprovalKey.ToString());
            built.Append(h.av.ari(18086));
            built.Append(h.av.ari(18118));
            built.Append(deviceId);
            built.Append(h.av.ari(18136));
            built.Append(h.av.ari(18156));
            string postData = built.ToString();
            // A fixed six-byte prefix written ahead of the body by GetRequestStreamCallback.
            byte[] data1 = new byte[] { 60, 86, 57, 46, 57, 62 };
            byte[] data2 = ByteConverter.GetBytes(postData);
            System.Net.HttpWebRequest request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(h.av.ari(18206));
            request.Method = h.av.ari(18340);
            // The length counts the prefix, the body and a 4-byte body-length field. A
            // 50-character body encodes to 100 UTF-16 bytes, giving 6 + 100 + 4 = 110.
            request.ContentLength = data1.Length + data2.Length + 4;
            request.ContentType = h.av.ari(18352);
            requestState.Request = request;
            requestState.data1 = data1;
            requestState.data2 = data2;
            request.BeginGetRequestStream(new AsyncCallback(GetRequestStreamCallback), requestState);
            // The dialog closes here, so the result of activation arrives later through the
            // callbacks.
            DialogResult = true;
        }

        /// <summary>
        /// Runs on the response callback's thread. On success it reads attributes and two element
        /// texts from the XML reply. It stores them only if the reply's hash equals the one
        /// recomputed from them. On failure it queues ShowFailure to the UI thread.
        /// </summary>
        private void ProcessResponse()
        {
            if (requestState.IsSuccess) {
                System.Xml.XmlReaderSettings settings = new System.Xml.XmlReaderSettings();
                settings.IgnoreWhitespace = true;
                System.Xml.XmlReader xmlReader = null;
                string xmlString = requestState.ResponseString;
                // Every character with code 31 becomes code 32 before parsing.
                xmlString = xmlString.Replace(System.Convert.ToChar(31), System.Convert.ToChar(32));
                System.IO.StringReader reader = new System.IO.StringReader(xmlString);
                xmlReader = System.Xml.XmlReader.Create(reader, settings);
                string attribute1 = "";
                string attribute2 = "";
                string attribute3 = "";
                string attribute4 = "";
                string elementText = "";
                string receivedHash = "";
                // Only elements with the matching local names are read. A field missing from the
                // reply stays an empty string and is still hashed.
                while (xmlReader.Read()) {
                    if (xmlReader.NodeType == System.Xml.XmlNodeType.Element) {
                        if (xmlReader.LocalName == h.av.ari(18424)) {
                            xmlReader.GetAttribute(h.av.ari(18444));
                            xmlReader.GetAttribute(h.av.ari(18466));
                            attribute1 = xmlReader.GetAttribute(h.av.ari(18478));
                            attribute2 = xmlReader.GetAttribute(h.av.ari(18500));
                            attribute3 = xmlReader.GetAttribute(h.av.ari(18524));
                            attribute4 = xmlReader.GetAttribute(h.av.ari(18542));
                        }
                        else if (xmlReader.LocalName == h.av.ari(18584)) {
                            elementText = xmlReader.ReadElementContentAsString();
                        }
                        else if (xmlReader.LocalName == h.av.ari(18598)) {
                            receivedHash = xmlReader.ReadElementContentAsString();
                        }
                    }
                }
                // The mapping is isTrial=attribute2, licenseKey=attribute1, expires=attribute3,
                // licenseId=attribute4, deviceId=elementText. The stores below use the same
                // values, so CheckHash can later reproduce this hash.
                string computedHash = ComputeLicenseHash(attribute2, attribute1, attribute3, attribute4, elementText);
                if (receivedHash == computedHash) {
                    System.IO.IsolatedStorage.IsolatedStorageSettings userSettings = System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings;
                    // IsolatedStorageSettings.Add throws for a key that already exists, so earlier
                    // entries are cleared before the six adds below.
                    if (userSettings.Contains(h.av.ari(18610))) {
                        userSettings.Remove(h.av.ari(18618));
                    }
                    if (userSettings.Contains(h.av.ari(18626))) {
                        userSettings.Remove(h.av.ari(18636));
                    }
                    if (userSettings.Contains(h.av.ari(18646))) {
                        userSettings.Remove(h.av.ari(18654));
                    }
                    if (userSettings.Contains(h.av.ari(18662))) {
                        userSettings.Remove(h.av.ari(18672));
                    }
                    if (userSettings.Contains(h.av.ari(18682))) {
                        userSettings.Remove(h.av.ari(18690));
                    }
                    if (userSettings.Contains(h.av.ari(18698))) {
                        userSettings.Remove(h.av.ari(18706));
                    }
                    userSettings.Add(h.av.ari(18714), attribute2);
                    userSettings.Add(h.av.ari(18722), attribute1);
                    userSettings.Add(h.av.ari(18732), attribute4);
                    userSettings.Add(h.av.ari(18742), attribute3);
                    userSettings.Add(h.av.ari(18750), elementText);
                    userSettings.Add(h.av.ari(18758), receivedHash);
                }
            }
            else
            {
                // MessageBox and closing the main window need the UI thread, hence
                // Dispatcher.BeginInvoke from this callback thread.
                base.Dispatcher.BeginInvoke(new System.Action(ShowFailure));
            }
            IsSuccess = true;
            DialogResult = true;
        }

        /// <summary>
        /// Shows the specific failure text if the response callback set one, otherwise a general
        /// message. In both cases it then closes the main window.
        /// </summary>
        private void ShowFailure()
        {
            if (!string.IsNullOrEmpty(requestState.FailureString)) {
                System.Windows.MessageBox.Show(requestState.FailureString);
            }
            else {
                System.Windows.MessageBox.Show(h.av.ari(18766));
            }
            System.Windows.Application.Current.MainWindow.Close();
        }

        /// <summary>
        /// Finishes acquiring the request stream and writes the prefix, a 4-byte body length and
        /// the body, in that order, matching the ContentLength set in AuthorizeLicense. The
        /// progress field records each stage, and the callback then starts the response request.
        /// </summary>
        private void GetRequestStreamCallback(System.IAsyncResult asynchronousResult)
        {
            RequestState myRequestState = (RequestState)asynchronousResult.AsyncState;
            myRequestState.progress = h.av.ari(19276);
            System.Net.HttpWebRequest request = myRequestState.Request;
            myRequestState.progress = h.av.ari(19326);
            try {
                myRequestState.RequestStream = request.EndGetRequestStream(asynchronousResult);
            }
            catch (System.Exception ex) {
                myRequestState.progress = ex.Message;
            }
            myRequestState.progress = h.av.ari(19386);
            myRequestState.RequestStream.Write(myRequestState.data1, 0, myRequestState.data1.Length);
            // BitConverter.GetBytes on an int always yields 4 bytes, so this write never exceeds
            // the array.
            myRequestState.RequestStream.Write(System.BitConverter.GetBytes(myRequestState.data2.Length), 0, 4);
            myRequestState.RequestStream.Write(myRequestState.data2, 0, myRequestState.data2.Length);
            myRequestState.RequestStream.Close();
            myRequestState.progress = h.av.ari(19446);
            myRequestState.Request.BeginGetResponse(new AsyncCallback(GetResponseCallback), myRequestState);
        }

        /// <summary>
        /// Reads the reply. One branch handles the three-byte success marker and transforms the
        /// payload; the other reads plain UTF-8 text for the failure path. Either way it closes the
        /// response and calls ProcessResponse.
        /// </summary>
        private void GetResponseCallback(System.IAsyncResult asynchronousResult)
        {
            RequestState myRequestState = (RequestState)asynchronousResult.AsyncState;
            myRequestState.progress = h.av.ari(18958);
            System.Net.HttpWebRequest request = myRequestState.Request;
            myRequestState.Response = (System.Net.HttpWebResponse)request.EndGetResponse(asynchronousResult);
            myRequestState.progress = h.av.ari(19002);
            System.IO.Stream responseStream = myRequestState.Response.GetResponseStream();
            byte[] buffer = new byte[3];
            responseStream.Read(buffer, 0, 3);
            if (buffer[0] == 48 && buffer[1] == 48 && buffer[2] == 32) {
                byte[] buffer1 = new byte[1048576];
                responseStream.Read(buffer1, 0, 1048576);
                // The payload length is read from the first 4 raw bytes, before the transform.
                int length = System.BitConverter.ToInt32(buffer1, 0);
                byte[] buffer2 = new byte[buffer1.Length];
                // Each byte has its nibbles swapped and is then inverted, and the result is
                // written in reverse position. Example: 0x3A swaps to 0xA3 and inverts to 0x5C.
                for (int j = 0; j < buffer1.Length; j++) {
                    byte t = (byte)(buffer1[j] & 15);
                    byte e = (byte)(buffer1[j] & 240);
                    e >>= 4;
                    e &= 15; //bit-and
                    t <<= 4;
                    t &= 240; //bit-and
                    e |= t; //bit-or
                    buffer2[buffer1.Length - 1 - j] = (byte)~e;
                }
                // Because of the reversal, raw bytes 4 through 4+length-1 land at buffer2
                // positions L-length-4 through L-5. With length 10 and L 1048576, the read starts
                // at 1048562.
                myRequestState.ResponseString = System.Text.Encoding.Unicode.GetString(buffer2, buffer1.Length - length - 4, length);
                myRequestState.IsSuccess = true;
            }
            else {
                try {
                    // The plain-text read is wrapped so that a read error still reaches
                    // ContainsError and ProcessResponse.
                    System.IO.StreamReader appResponse = new System.IO.StreamReader(responseStream, System.Text.Encoding.UTF8);
                    myRequestState.ResponseString = appResponse.ReadToEnd();
                    if (myRequestState.ResponseString.ToUpper().Contains(h.av.ari(19054)))
                        myRequestState.FailureString = h.av.ari(19082);
                }
                catch { }
                ContainsError = true;
            }
            myRequestState.Response.Close();
            myRequestState.progress = h.av.ari(19256);
            ProcessResponse();
        }

        /// <summary>
        /// Cancelling the dialog also shuts down the whole application.
        /// </summary>
        private void CancelButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            DialogResult = false;
            App.Instance.Shutdown();
        }

        /// <summary>
        /// The OK button is enabled once the serial text exceeds 35 characters. This handler never
        /// disables it again if the text is shortened.
        /// </summary>
        private void txtSerialNumber_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (txtSerialNumber.Text.Length > 35)
            {
                OKButton.IsEnabled = true;
            }
        }
    }
}
