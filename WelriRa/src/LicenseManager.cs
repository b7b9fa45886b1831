/*
 * Holds the program's license state: whether it runs as a trial, when that trial began, whether it
 * is activated online, and the registration details and partner ID. ValidateLicense gathers
 * hardware identifiers, loads the encrypted state from the current user's registry through
 * GetLicenseState, shows ActivationDialog when not activated, and writes the result back with
 * StoreLicenseState. Activate and Deactivate exchange comma-separated, encrypted messages with a
 * server over HTTP POST, using the same Rijndael instance that protects the registry record.
 * GetTrialTimeInfo and CheckForPendingExpiration turn the stored start time into remaining-time
 * text, a one-time warning near the end, and a process exit once the trial has run out. Methods
 * marked Conditional on LICENSING_ENABLED are dropped at their call sites in builds without that
 * symbol, and any ref arguments then keep the values the caller passed.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using System.Net;
using System.Diagnostics;
using System.Windows;
using System.Windows.Forms;
using System.Xml.XPath;
using Microsoft.Win32;

using WelriRa.Settings;

namespace WelriRa
{
    class LicenseManager
    {
        /// <summary>
        /// ID's of the various partners
        /// </summary>
        public enum PartnerIDs
        {
            /// <summary>
            /// These numbers are compared with the partner ID parsed from the server reply and kept
            /// in the registry record, so existing values must keep their numbers.
            /// </summary>
            LanvaVan = 0,
            Talveto = 1,
            Mark = 2,
            DalteNo = 3,
            DalteNoHandout = 4,
            GalteLio = 5,
            BrasaNia = 6,
            ElvaRix = 7,
            CaldaDex = 8,
            Briredex = 9
        };

        /// <summary>
        /// Created once when the class is first used. Every caller, including ActivationDialog,
        /// shares this instance's state.
        /// </summary>
        private static readonly LicenseManager s_singleton = new LicenseManager();
        /// <summary>
        /// Used by every encrypt and decrypt call in this class, so registry records and server
        /// messages can only be read back with this same key and IV.
        /// </summary>
        private readonly byte[] initVector = new byte[16];
        private readonly byte[] key = new byte[32];
        private readonly TimeSpan trialLength = TimeSpan.FromDays(30.0);
        /// <summary>
        /// Indexed by activationProfile in ActivationProfileName.
        /// </summary>
        public readonly string[] activationProfileNames = new string[] { "Home", "Work", "Laptop" };
        private RijndaelManaged crypto;
        private Random rand = new Random();
        /// <summary>
        /// The separator for every message and stored record. Fields must not contain commas, which
        /// is why hardware identifiers pass through ReplaceCommas and the dialog strips commas from
        /// the name and organization.
        /// </summary>
        private char[] licenseSplits = new char[] { ',' };
        private string cpuId;
        private string moboId;
        private string hdId;
        private string osName;

        private const string ACTIVATION_URL = "http://www.activation-hub.example/Licensing/Activate";
        private const string DEACTIVATION_URL = "http://www.activation-hub.example/Licensing/Deactivate";
        private const int EXPIRATION_WARNING_THRESHHOLD_MINS = 60;

        public const string REGISTRATION_INFO_FILENAME = @"Settings\RegistrationInfo.xml";
        private const string REGISTRATION_INFO_NODE_NAME = "RegistrationInfo";
        private const string NAME_ATTRIBUTE_NAME = "name";
        private const string ORGANIZATION_ATTRIBUTE_NAME = "organization";
        private const string SERIAL_NUMBER_ATTRIBUTE_NAME = "serialNumber";
        
        private const string REGISTRY_PARENT_NODE = @"Software";
        private const string REGISTRY_LANVAVAN_NODE = @"LanvaVan";
        private const string REGISTRY_LICENSE_DATA_PARAMETER = @"Data";
        private const string REGISTRY_REGISTRATION_NAME_PARAMETER = @"RegistrationName";
        private const string REGISTRY_REGISTRATION_ORGANIZATION_PARAMETER = @"RegistrationOrganization";
        private const string REGISTRY_SERIAL_NUMBER_PARAMETER = @"SerialNumber";
        private const string REGISTRY_ACTIVATION_PROFILE_PARAMETER = @"ActivationProfile";

        /// <summary>
        /// Written into each stored record. GetLicenseState rejects records with a higher version,
        /// expects version 1 to be one field shorter, and discards trial start times from versions
        /// below 7.
        /// </summary>
        private const int CURRENT_REGISTRY_VERSION = 7;
        /// <summary>
        /// Sent as field 1 of each request, and required as field 1 of each reply.
        /// </summary>
        private const string CURRENT_PROTOCOL_VERSION = "2";

        /// <summary>
        /// The defaults describe an unactivated trial that has not started. GetLicenseState
        /// restores these values before and after every failed read.
        /// </summary>
        private bool isTrial = true;
        private bool trialStarted = false;
        private DateTime trialStartTime;
        private bool isActivated = false;
        private string serialNumber = "";
        private int activationProfile = 0;
        private int partnerID = -1;
        private string registrationName = "";
        private string registrationOrganization = "";

        /// <summary>
        /// Limits the near-expiry warning to one showing per run of the program.
        /// </summary>
        private bool haveWarnedAboutPendingExpiration = false;

        private LicenseManager()
        {
            crypto = new RijndaelManaged();
            crypto.IV = initVector;
            crypto.Key = key;
        }

        public static LicenseManager Singleton
        {
            get { return s_singleton; }
        }

        /// <summary>
        /// Validate LanvaVan license
        /// </summary>
        [System.Diagnostics.Conditional("LICENSING_ENABLED")]
        public void ValidateLicense()
        {
            try
            {
                cpuId = Hardware.GetProcessorId();
                moboId = Hardware.GetMotherBoardID();
                // Always empty here, so the drive field is empty in messages and stored records.
                hdId = "";
                osName = Hardware.GetWindowsId();

                // Must come after the hardware lookups, because GetLicenseState compares the
                // stored identifiers with cpuId and moboId.
                GetLicenseState();

                // An activated license skips the dialog and leaves the registry unchanged.
                if (isActivated)
                    return;

                ActivationDialog ad = new ActivationDialog(this.trialStarted, this.registrationName, this.registrationOrganization, this.serialNumber, this.activationProfile);
                ad.ShowDialog();
                if (ad.Cancelled)
                {
                    // Cancelling ends the whole process with exit code 0.
                    Environment.Exit(0);
                }
                else if (ad.TrialMode)
                {
                    this.isTrial = true;
                    // An existing start time is kept, so choosing Trial again does not restart the
                    // clock.
                    if (!this.trialStarted)
                    {
                        this.trialStarted = true;
                        this.trialStartTime = DateTime.Now;
                    }
                    LanvaVanMessageBox.Show(WelriRa.Properties.Resources.Licensing_TrialPeriodRestrictions, "Trial Restrictions");
                }
                else if (ad.FullyActivated)
                {
                    this.isTrial = false;
                    this.isActivated = true;
                }
                // Reached for both the trial and the activation outcomes, because the dialog
                // clears cancelled only on those two paths.
                this.registrationName = ad.RegName;
                this.registrationOrganization = ad.Organization;
                this.serialNumber = ad.SerialNumber;
                this.activationProfile = ad.ActivationProfile;

                //record state in registry
                StoreLicenseState();
            }
            catch (Exception e)
            {
                Trace.WriteLine("Caught an exception in ValidateLicense(): " + e);
                LanvaVanMessageBox.Show("Licensing error.");
                // Any failure during validation ends the process with exit code 1.
                Environment.Exit(1);
            }
        }

        /// <summary>
        /// Sends a single encrypted line with these fields in order: a random number, the protocol
        /// version, name, organization, serial number, profile, four hardware identifiers and a
        /// second random number. The reply must decrypt to exactly four comma-separated fields,
        /// with field 1 equal to the protocol version and field 2 of the form "Success!&lt;partner
        /// id&gt;". For example, "Success!9" sets partnerID to 9 and the method returns null. Any
        /// other outcome returns the text to show the user. The method does not change isActivated;
        /// ValidateLicense does that after the dialog reports success.
        /// </summary>
        public string Activate(string name, string organization, string serialNumber, int activationProfile)
        {
            WebRequest webRequest = null;
            // 1.7.2a: populate the request       
            try
            {
                // The address from the settings wins; the constant is used only when that setting
                // is null.
                webRequest = WebRequest.Create(ApplicationSettings.Singleton.ActivationURL ?? ACTIVATION_URL);
                webRequest.ContentType = "application/x-www-form-urlencoded";
                webRequest.Method = "POST";
                // Uses the system proxy, authenticated with the current user's credentials.
                webRequest.Proxy = WebRequest.GetSystemWebProxy();
                webRequest.Proxy.Credentials = CredentialCache.DefaultCredentials;

                // Name and organization go in unchanged, so they rely on the dialog having removed
                // commas. The random numbers at each end make repeated requests encrypt to
                // different bytes.
                string activationMessage = rand.Next().ToString() + "," + CURRENT_PROTOCOL_VERSION + "," +
                                           name + "," + organization + "," +
                                           serialNumber + "," + activationProfile + "," +
                                           ReplaceCommas(cpuId) + "," + ReplaceCommas(moboId) + "," +
                                           ReplaceCommas(hdId) + "," + ReplaceCommas(osName) + "," +
                                           rand.Next();
                byte[] messageData = EncryptString(activationMessage);

                // Must be set before GetRequestStream opens the body.
                webRequest.ContentLength = messageData.Length;

                using (Stream stream = webRequest.GetRequestStream())
                {
                    //send activation message
                    stream.Write(messageData, 0, messageData.Length);
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error sending activation message to server:\n" + e);
                return "Error sending activation message to server:\n" + e.Message;
            }

            WebResponse webResponse = null;
            BinaryReader reader = null;
            // 1.7.2a:  process response
            try
            {
                webResponse = webRequest.GetResponse();
                if (webResponse == null)
                {
                    Trace.WriteLine("No response from activation server.");

                    return "No response from activation server.";
                }

                reader = new BinaryReader(webResponse.GetResponseStream());

                // Reads at most 10 * 1024 bytes of the reply before decrypting.
                string responseStr = DecryptString(reader.ReadBytes(10 * 1024));
                string[] responseArr = responseStr.Split(licenseSplits);
                // Only fields 1 and 2 are examined; fields 0 and 3 only have to be present.
                if (responseArr.Length != 4)
                {
                    Trace.WriteLine("Error with activation response.");

                    return "Error with activation response.";
                }

                string protocolStr = responseArr[1];
                string messageStr = responseArr[2];
                if (!protocolStr.Equals(CURRENT_PROTOCOL_VERSION))
                {
                    Trace.WriteLine("Error with activation response protocol.");

                    return "Error with activation response.";
                }
                // Any reply that does not start with "Success!" is returned as the error text
                // shown to the user.
                if (!messageStr.StartsWith("Success!"))
                {
                    Trace.WriteLine(messageStr);

                    return messageStr;
                }

                // Splitting "Success!3" gives "Success" and "3"; anything other than exactly two
                // parts is rejected.
                string[] sepStrArr = messageStr.Split('!');
                partnerID = -1;
                if (sepStrArr.Length != 2 || !int.TryParse(sepStrArr[1], out partnerID))
                {
                    Trace.WriteLine("Error with activation response.");

                    return "Error with activation response.";
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error with activation response:\n" + e);
                return "Error with activation response:\n" + e.Message;
            }
            finally
            {
                // Runs on every path, including the early returns, so both the response and the
                // reader are closed.
                if (webResponse != null)
                    webResponse.Close();
                if (reader != null)
                    reader.Close();
            }

            Trace.WriteLine("Activation successful!");

            return null;
        }

        [System.Diagnostics.Conditional("LICENSING_ENABLED")]
        public void Deactivate()
        {
            // Does nothing unless a license is currently activated.
            if (!isActivated)
                return;

            // set object state
            isActivated = false;
            // Local state is cleared and stored before the server is contacted, so the program is
            // deactivated here even if the request or reply then fails.
            isTrial = true;
            partnerID = -1;
            StoreLicenseState();

            WebRequest webRequest = null;
            // 1.7.2a: populate the request       
            try
            {
                webRequest = WebRequest.Create(ApplicationSettings.Singleton.DeactivationURL ?? DEACTIVATION_URL);
                webRequest.ContentType = "application/x-www-form-urlencoded";
                webRequest.Method = "POST";
                webRequest.Proxy = WebRequest.GetSystemWebProxy();
                webRequest.Proxy.Credentials = CredentialCache.DefaultCredentials;

                // Carries fewer fields than the activation message: there is no name, organization
                // or OS identifier.
                string deactivationMessage = rand.Next().ToString() + "," + CURRENT_PROTOCOL_VERSION + "," +
                                             serialNumber + "," + activationProfile + "," +
                                             ReplaceCommas(cpuId) + "," + ReplaceCommas(moboId) + "," +
                                             ReplaceCommas(hdId) + "," + rand.Next();
                byte[] messageData = EncryptString(deactivationMessage);

                webRequest.ContentLength = messageData.Length;

                using (Stream stream = webRequest.GetRequestStream())
                {
                    //send deactivation message
                    stream.Write(messageData, 0, messageData.Length);
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error sending deactivation message to server:\n" + e);
                LanvaVanMessageBox.Show("Error sending deactivation message to server:\n" + e.Message, "Deactivation Error");
                return;
            }

            WebResponse webResponse = null;
            BinaryReader reader = null;
            // 1.7.2a:  process response
            try
            {
                webResponse = webRequest.GetResponse();
                if (webResponse == null)
                {
                    Trace.WriteLine("No response from activation server.");
                    LanvaVanMessageBox.Show("No response from activation server.", "Deactivation Error");
                    return;
                }

                reader = new BinaryReader(webResponse.GetResponseStream());

                string responseStr = DecryptString(reader.ReadBytes(10 * 1024));
                string[] responseArr = responseStr.Split(licenseSplits);
                if (responseArr.Length != 4)
                {
                    Trace.WriteLine("Error with deactivation response.");
                    LanvaVanMessageBox.Show("Error with deactivation response.", "Deactivation Error");
                    return;
                }

                string protocolStr = responseArr[1];
                string messageStr = responseArr[2];
                if (!protocolStr.Equals(CURRENT_PROTOCOL_VERSION))
                {
                    Trace.WriteLine("Error with activation response protocol.");
                    LanvaVanMessageBox.Show("Error with activation response.", "Deactivation Error");
                    return;
                }
                // Needs an exact "Success!"; unlike activation, no partner ID follows it.
                if (!messageStr.Equals("Success!"))
                {
                    Trace.WriteLine(messageStr);
                    LanvaVanMessageBox.Show(messageStr, "Deactivation Error");
                    return;
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error with deactivation response:\n" + e);
                LanvaVanMessageBox.Show("Error with deactivation response:\n" + e.Message, "Deactivation Error");
                return;
            }
            finally
            {
                if (webResponse != null)
                    webResponse.Close();
                if (reader != null)
                    reader.Close();
            }

            Trace.WriteLine("Deactivation successful!");

            LanvaVanMessageBox.Show("Deactivation successful.", "Success");
        }

        [System.Diagnostics.Conditional("LICENSING_ENABLED")]
        public void GetIsTrial(ref bool isTrial)
        {
            // When LICENSING_ENABLED is not defined, the call is removed and the caller's variable
            // keeps its value.
            isTrial = this.isTrial;
        }

        [System.Diagnostics.Conditional("LICENSING_ENABLED")]
        public void GetIsFullyActivated(ref bool isFullyActivated)
        {
            isFullyActivated = this.isActivated;
        }

        /// <summary>
        /// Sets trialTimeElapsed and expired only on the started-trial path, so callers must
        /// initialise them. With a 30-day trial and 28 days 03:15:20 elapsed, the remaining time is
        /// 1 day 20:44:40, and the text reads "1 Day &amp; 20:44:40".
        /// </summary>
        [System.Diagnostics.Conditional("LICENSING_ENABLED")]
        public void GetTrialTimeInfo(ref TimeSpan trialTimeElapsed, ref string timeRemainingString, ref bool expired)
        {
            if (!this.isTrial)
            {
                //Not trial.  fully licensed.
                timeRemainingString = "Not Applicable";
                return;
            }

            if (!this.trialStarted)
            {
                //trial hasn't been started yet
                timeRemainingString = "Trial Not Started";
                return;
            }

            trialTimeElapsed = DateTime.Now - this.trialStartTime;
            // The trial counts as expired from the exact moment the elapsed time reaches the full
            // length.
            if (trialTimeElapsed >= this.trialLength)
            {
                expired = true;
                timeRemainingString = "Trial Expired";
                return;
            }

            //calculate time remaining string
            TimeSpan timeRemaining = this.trialLength - trialTimeElapsed;
            timeRemainingString = "";
            if (timeRemaining.Days > 0)
            {
                int days = timeRemaining.Days;
                timeRemainingString = days.ToString() + (days > 1 ? " Days & " : " Day & ");
                // Removes the day count so that only hours, minutes and seconds are left to
                // format.
                timeRemaining = new TimeSpan(timeRemaining.Hours, timeRemaining.Minutes, timeRemaining.Seconds);
            }
            // When less than a day remains, only this part is shown, for example "00:59:59".
            timeRemainingString += String.Format("{0:00}:{1:00}:{2:00}", timeRemaining.Hours, timeRemaining.Minutes, timeRemaining.Seconds);
        }

        [System.Diagnostics.Conditional("LICENSING_ENABLED")]
        public void CheckForPendingExpiration()
        {
            // Applies only to a trial that has started; activated or unstarted states do nothing.
            if (isTrial && trialStarted)
            {
                TimeSpan elapsed = new TimeSpan();
                string timeRemainingString = "";
                bool expired = false;
                GetTrialTimeInfo(ref elapsed, ref timeRemainingString, ref expired);

                string moreWarning = "";
                if (expired)
                {
                    try
                    {
                        LanvaVanMessageBox.MessageBoxResult mbr = LanvaVanMessageBox.Show(WelriRa.Properties.Resources.Licensing_TrialExpired, "Trial Expired", LanvaVanMessageBox.MessageBoxButton.YesNo);
                        if (mbr == LanvaVanMessageBox.MessageBoxResult.Yes)
                        {
                            Process.Start(ApplicationSettings.Singleton.ProductWebURL);
                        }
                    }
                    finally
                    {
                        // Runs even if the message box or Process.Start throws, so an expired
                        // trial always ends the process, whatever the user answers.
                        Environment.Exit(0);
                    }
                }

                if (!haveWarnedAboutPendingExpiration)
                {
                    // For example, 29 days 23:30 elapsed leaves 30 minutes, which is within the
                    // 60-minute threshold, so the warning appears once.
                    TimeSpan timeDifference = this.trialLength - elapsed;
                    if (timeDifference.TotalMinutes <= EXPIRATION_WARNING_THRESHHOLD_MINS)
                    {
                        haveWarnedAboutPendingExpiration = true;
                        LanvaVanMessageBox.Show(WelriRa.Properties.Resources.Licensing_TrialExpirationWarning + moreWarning, "WARNING: Trial Nearly Expired!");
                    }
                }
            }
        }

        #region Cryptography

        byte[] EncryptString(string clearString)
        {
            // Both directions use Encoding.Default, so text is converted with the system's default
            // encoding on both encrypt and decrypt.
            return Encrypt(Encoding.Default.GetBytes(clearString));
        }

        byte[] Encrypt(byte[] clearData)
        {
            using (MemoryStream stream = new MemoryStream())
            using (CryptoStream crypt = new CryptoStream(stream, crypto.CreateEncryptor(), CryptoStreamMode.Write))
            {
                crypt.Write(clearData, 0, clearData.Length);

                // Closing the CryptoStream writes the final padded block. ToArray still returns
                // the bytes after the MemoryStream is closed.
                crypt.Close();
                stream.Close();

                return stream.ToArray();
            }

        }

        string DecryptString(byte[] encryptedData)
        {
            byte[] clearData = Decrypt(encryptedData);

            // The buffer from Decrypt is as long as the ciphertext, and padding makes that longer
            // than the plaintext. For example, 20 plaintext bytes in 32 ciphertext bytes leave 12
            // trailing zeros, which are cut off here.
            int nullIndex = Array.IndexOf<byte>(clearData, 0);
            if (nullIndex >= 0)
            {
                return Encoding.Default.GetString(clearData, 0, nullIndex);
            }
            else
            {
                return Encoding.Default.GetString(clearData);
            }

        }

        byte[] Decrypt(Stream stream)
        {
            using (CryptoStream crypt = new CryptoStream(stream, crypto.CreateDecryptor(), CryptoStreamMode.Read))
            {
                // Sizes the buffer from stream.Length, so the stream must support Length. This
                // method also closes the stream it is given.
                byte[] clearData = new byte[stream.Length];

                crypt.Read(clearData, 0, clearData.Length);

                crypt.Close();
                stream.Close();

                return clearData;
            }
        }

        string DecryptString(Stream stream)
        {
            byte[] clearData = Decrypt(stream);
            // Applies the same cut at the first zero byte as the byte-array overload.
            int nullIndex = Array.IndexOf<byte>(clearData, 0);
            if (nullIndex >= 0)
            {
                return Encoding.Default.GetString(clearData, 0, nullIndex);
            }
            else
            {
                return Encoding.Default.GetString(clearData);
            }
        }

        byte[] Decrypt(byte[] encryptedData)
        {
            // Wraps the bytes in a stream so they share the stream-based decryption path.
            using (MemoryStream decStream = new MemoryStream(encryptedData))
            {
                return Decrypt(decStream);
            }
        }

        #endregion

        // LoadOldCachedRegistrationInfo:
        //
        // registration information in the app data folder is obsolete.  These days, the
        // data is all cached to the registry, so this information is retrievable if
        // it was cached in the registry.  These days, it is only stored in the app data
        // folder when people have upgraded, and the registry-based info is not available.
        // 
        private void LoadOldCachedRegistrationInfo()
        {
            try
            {
                //load old cached registration info from xml file (for upgrading users)
                string path = Path.Combine(ApplicationSettings.Singleton.DataDirectory, REGISTRATION_INFO_FILENAME);
                // If the file is absent, the current registration fields are left unchanged.
                if (!File.Exists(path))
                    return;
                XPathDocument doc = WelriRa.XMLTools.LoadXPathDocSafely(path);
                XPathNavigator xn = WelriRa.XMLTools.GetRequiredSingleNode(doc.CreateNavigator(), REGISTRATION_INFO_NODE_NAME);
                registrationName = WelriRa.XMLTools.GetRequiredStringAttribute(xn, NAME_ATTRIBUTE_NAME);
                registrationOrganization = WelriRa.XMLTools.GetRequiredStringAttribute(xn, ORGANIZATION_ATTRIBUTE_NAME);
                serialNumber = WelriRa.XMLTools.GetRequiredStringAttribute(xn, SERIAL_NUMBER_ATTRIBUTE_NAME);
            }
            catch(Exception e)
            {
                Trace.WriteLine("Error loading old cached registration info: " + e);
                // Any read or parse error clears all three fields to null, and those values are
                // later passed to the dialog.
                registrationName = null;
                registrationOrganization = null;
                serialNumber = null;
            }
        }

        private void GetLicenseState()
        {
            try
            {
                // The state is reset first, so every early return below leaves an unactivated,
                // unstarted trial.
                this.isTrial = true;
                this.trialStarted = false;
                this.isActivated = false;
                this.partnerID = -1;

                RegistryKey rk = Registry.CurrentUser.OpenSubKey(REGISTRY_PARENT_NODE + @"\" + REGISTRY_LANVAVAN_NODE);
                bool firstTime = false;
                byte[] encData = null;
                // A missing key or Data value is treated as a first run, and only the old XML
                // registration file is consulted.
                if (rk == null)
                {
                    firstTime = true;
                }
                else
                {
                    encData = rk.GetValue(REGISTRY_LICENSE_DATA_PARAMETER) as byte[];
                    if (encData == null)
                        firstTime = true;
                }

                if (firstTime)
                {
                    LoadOldCachedRegistrationInfo();
                    return;
                }

                // Read before the record is decrypted, so these values survive even when the
                // record is rejected later.
                registrationName = rk.GetValue(REGISTRY_REGISTRATION_NAME_PARAMETER) as string;
                registrationOrganization = rk.GetValue(REGISTRY_REGISTRATION_ORGANIZATION_PARAMETER) as string;
                serialNumber = rk.GetValue(REGISTRY_SERIAL_NUMBER_PARAMETER) as string;
                // DWORD registry values come back as int. Any other type leaves the current
                // profile unchanged.
                int? ap = rk.GetValue(REGISTRY_ACTIVATION_PROFILE_PARAMETER) as int?;
                if (ap.HasValue)
                    this.activationProfile = ap.Value;

                // Uses the layout StoreLicenseState writes: random number, version, CPU,
                // motherboard, drive, isTrial, trialStarted, start time, isActivated, partner ID,
                // random number.
                string[] stateArray = DecryptString(encData).Split(licenseSplits);
                int version = -1;
                if (!int.TryParse(stateArray[1], out version) || version < 0 || version > CURRENT_REGISTRY_VERSION)
                {
                    throw new Exception("Invalid data protocol.");
                }

                // Current records have 11 fields; version 1 records have 10 and carry no partner
                // ID, so partnerString stays null for versions 0 and 1.
                int desiredLength = 7 + 2 + 2;
                if (version == 1)
                    desiredLength -= 1;
                if (stateArray.Length != desiredLength)
                {
                    throw new Exception("Invalid data.");
                }
                string prevCPUId = stateArray[2];
                string prevMoboId = stateArray[3];
                string prevDriveId = stateArray[4];
                string trialStr = stateArray[5];
                string trialStartStr = stateArray[6];
                string trialStartTimeStr = stateArray[7];
                string licensedStr = stateArray[8];
                string partnerString = version > 1 ? stateArray[9] : null;
                if (partnerString != null && !int.TryParse(partnerString, out this.partnerID))
                {
                    throw new Exception("Invalid data.");
                }

                // Only the CPU and motherboard identifiers are compared. On a mismatch the reset
                // state is kept, so ValidateLicense shows the activation dialog afterward.
                if (!cpuId.Equals(prevCPUId) || !moboId.Equals(prevMoboId))
                {
                    if (LanvaVanMessageBox.Show("Your computer hardware does not match the hardware that was used to activate LanvaVan.\nIf you have upgraded your computer since you installed LanvaVan,\nplease contact customer support.\n\nDo you wish to go to the web site?", "Hardware Does Not Match", LanvaVanMessageBox.MessageBoxButton.YesNo) == LanvaVanMessageBox.MessageBoxResult.Yes)
                    {
                        Process.Start(ApplicationSettings.Singleton.ProductWebURL);
                    }
                    return;
                }

                this.isTrial = Boolean.Parse(trialStr);
                this.trialStarted = Boolean.Parse(trialStartStr);
                if (trialStarted)
                {
                    if (version < 7)
                    {
                        this.trialStarted = false; // Can't restart version < 7 trials
                    }
                    else
                    {
                        // Parsed with the current culture, the same one StoreLicenseState relies
                        // on when it writes the time with default formatting.
                        this.trialStartTime = DateTime.Parse(trialStartTimeStr);
                    }
                }
                this.isActivated = Boolean.Parse(licensedStr);
            }
            catch (Exception)
            {
                // Any decryption, version, length or parse failure falls back to an unstarted,
                // unactivated trial. Registration text already read is kept.
                this.isTrial        = true;
                this.trialStarted   = false;
                this.isActivated    = false;
                this.partnerID      = -1;
            }
        }

        /// <summary>
        /// Writes the state under HKCU\Software\LanvaVan, creating the subkey if it is missing.
        /// Returns false on any exception; ValidateLicense and Deactivate do not use the result.
        /// </summary>
        private bool StoreLicenseState()
        {
            try
            {
                RegistryKey rk = Registry.CurrentUser.OpenSubKey(REGISTRY_PARENT_NODE, true);

                RegistryKey dashRK = rk.OpenSubKey(REGISTRY_LANVAVAN_NODE, true);
                if (dashRK == null)
                {
                    dashRK = rk.CreateSubKey(REGISTRY_LANVAVAN_NODE);
                }

                // Lays out 11 fields matching CURRENT_REGISTRY_VERSION. Booleans are written as
                // "True" or "False", which Boolean.Parse in GetLicenseState reads back.
                string clearData = rand.Next().ToString() + "," + CURRENT_REGISTRY_VERSION.ToString() + "," +
                                    cpuId + "," + moboId + "," + hdId + "," +
                                    isTrial + "," + trialStarted.ToString() + "," + trialStartTime + "," + isActivated + "," + partnerID + "," +
                                    rand.Next().ToString();
                byte[] encData = EncryptString(clearData);


                // Only the license record is encrypted. The name, organization and serial number
                // are stored as plain strings, and the profile as a DWORD.
                dashRK.SetValue(REGISTRY_LICENSE_DATA_PARAMETER, encData, RegistryValueKind.Binary);
                dashRK.SetValue(REGISTRY_REGISTRATION_NAME_PARAMETER, this.registrationName);
                dashRK.SetValue(REGISTRY_REGISTRATION_ORGANIZATION_PARAMETER, this.registrationOrganization);
                dashRK.SetValue(REGISTRY_SERIAL_NUMBER_PARAMETER, this.serialNumber);
                dashRK.SetValue(REGISTRY_ACTIVATION_PROFILE_PARAMETER, this.activationProfile);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        private String ReplaceCommas(String str)
        {
            // Keeps an identifier from adding extra fields to a comma-separated message; for
            // example, "A,B" becomes "A;B".
            return str.Replace(',', ';');
        }

        public string SerialNumber
        {
            get { return this.serialNumber; }
        }

        public TimeSpan TrialLength
        {
            get { return this.trialLength; }
        }

        public string ActivationProfileName
        {
            // activationProfile must be 0, 1 or 2 to index the three names.
            get { return activationProfileNames[activationProfile]; }
        }

        public bool IsBriredexLanvaVan
        {
            // True only when the server or stored record gave partner ID 9.
            get { return this.partnerID == (int)PartnerIDs.Briredex; }
        }

        public int PartnerID
        {
            // -1 means no partner ID has been received or loaded.
            get { return this.partnerID; }
        }
    }
}
