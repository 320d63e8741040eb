/*
 * Decides which licensed features the running product may use, based on the data held by an EzKey,
 * a HASP hardware key or a software key, and keeps that decision current. Callers usually run
 * CheckKeyAtStart first, then StartContinuousCheck, which polls the key on a background task and
 * watches for a key being swapped. OnKeyChanged is raised with the old and new feature lists
 * whenever EnabledFeatures or InstancesNumberStatus changes. Slots on the key are shared through
 * paired lists: WorkingApps and WaitingLineApps hold app start times, and ConnectedDevices and
 * WaitingLineDevices hold device serials. A newcomer writes a claim into a waiting slot, and the
 * slot's holder keeps it by rewriting that claim through UpdateOwnKeyRecord. The static
 * SerialNumbers list is shared by every instance in the process.
 */
using Aladdin.HASP;
using DevExpress.Xpf.Core;
using DevExpress.XtraPrinting.Native;
using CalvoMex.Data;
using CalvoMex.Debugging;
using CalvoMex.Utils;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace CalvoMex.DRM
{
    /// <summary>
    /// Wraps one EzKey held in myKey, the product it checks and the app start time that identifies
    /// this running instance in the key's slot lists. Most Key_ properties forward to myKey without
    /// a null check.
    /// </summary>
    public class ProductChecker
    {
        /// <summary>
        /// A FILETIME value, counted in 100-nanosecond ticks since 1601 UTC. It is the identity
        /// stored in WorkingApps and WaitingLineApps and is the key of the ConnectedDevices pairs,
        /// so it must stay unchanged for the life of the instance.
        /// </summary>
        public long AppStartTime { get; private set; }

        //Key features
        private EzKey myKey { get; set; }
        /// <summary>
        /// Reports EzKeyType.Default instead of throwing when no key object exists.
        /// </summary>
        public EzKey.EzKeyType KeyType
        {
            get
            {
                if (myKey != null)
                {
                    return myKey.KeyType;
                }
                else { return EzKey.EzKeyType.Default; }
            }
        }
        /// <summary>
        /// Returns 0 when there is no key, which is the same value the polling loop stores when no
        /// key data is found.
        /// </summary>
        public int DeviceId
        {
            get
            {
                if (myKey != null)
                {
                    return myKey.DeviceId;
                }
                else { return 0; }
            }
        }
        public string DeviceId_string
        {
            get
            {
                return myKey.DeviceId_string;
            }
        }
        public int Key_CustomerId
        {
            get { return myKey.Key_CustomerId; }
        }
        public int Key_InstancesNumber
        {
            get { return myKey.Key_InstancesNumber; }
        }
        public int Key_AppUsages
        {
            get { return myKey.Key_AppUsages; }
        }
        public int Key_CurrentAppUsages
        {
            get { return myKey.Key_CurrentAppUsages; }
        }
        public int Key_DevicesNumber
        {
            get { return myKey.Key_DevicesNumber; }
        }
        public string Key_OrgName
        {
            get { return myKey.Key_OrgName; }
        }
        public string Key_UserName
        {
            get { return myKey.Key_UserName; }
        }
        public string Key_Email
        {
            get { return myKey.Key_Email; }
        }
        public string Key_ExpirationDate_string
        {
            get { return myKey.Key_ExpirationDate_string; }
        }
        /// <summary>
        /// Counts days from the key's LastKnownTime, not from the current clock, and rounds to a
        /// whole number. For example, an expiration 10.6 days after LastKnownTime shows "11".
        /// Math.Round's default banker's rounding turns 2.5 days into "2".
        /// </summary>
        public string Key_DaysLeft_string
        {
            get { return Math.Round((myKey.KeyData.LicenseData.ExpirationDate - myKey.KeyData.TracingInfo.LastKnownTime).TotalDays, 0).ToString(); }
        }
        /// <summary>
        /// Can be negative once CurrentAppUsages passes AppUsages. For example, 100 allowed and 103
        /// used gives "-3".
        /// </summary>
        public string Key_RemainingUsages_string
        {
            get { return (myKey.KeyData.LicenseData.AppUsages - myKey.KeyData.TracingInfo.CurrentAppUsages).ToString(); }
        }
        public Dictionary<Product, List<int>> Key_Licenses
        {
            get { return myKey.Key_Licenses; }
        }
        public string Key_Licenses_string
        {
            get { return myKey.Key_Licenses_string; }
        }
        public string Key_LicType_string
        {
            get { return myKey.Key_LicType_string; }
        }
        public LicenseType Key_LicType
        {
            get { return myKey.Key_LicType; }
        }
        /// <summary>
        /// The status is read from myKey on every access. CheckProductLicense, CheckKeyAtStart and
        /// the polling loop change it through UpdateKeyStatus and SetEzKeyStatus.
        /// </summary>
        public EzKey.EzKeyStatus ProductStatus
        {
            get
            {
                return myKey.KeyStatus;
            }
        }
        public DateTime Key_ExpirationDate
        {
            get
            {
                return myKey.Key_ExpirationDate;
            }
        }
        public DateTime Key_LastKnownTime
        {
            get
            {
                return myKey.Key_LastKnownTime;
            }
        }
        /// <summary>
        /// Starts at the enum's default value. SaveInstanceToKey moves it to Checked or Failed, and
        /// the polling loop moves it through Undefined to Checked when the key type changes.
        /// </summary>
        private EzKey.InstancesNumberVerificationStatus _instancesNumberStatus;
        public EzKey.InstancesNumberVerificationStatus InstancesNumberStatus
        {
            get {
                return _instancesNumberStatus;
            }
            set {
                // The event fires only on a real change. Setting the same status again raises
                // nothing.
                if (_instancesNumberStatus != value)
                {
                    _instancesNumberStatus = value;
                    // Both arguments are the same list, so handlers learn that the status changed,
                    // not the features. Reading EnabledFeatures here may first load the features
                    // lazily.
                    OnKeyChanged?.Invoke(null, new LicenseChangedEventArgs(EnabledFeatures, EnabledFeatures));
                }
            }
        }
        /// <summary>
        /// Never null. An empty list means no features and also triggers a lazy reload through the
        /// getter.
        /// </summary>
        private List<int> enabledFeatures = new List<int>();
        public List<int> EnabledFeatures
        {
            get
            {
                // Each read of an empty list calls GetProductFeatures again. An unlicensed product
                // therefore reruns the key checks every time this property is read.
                if (enabledFeatures.Count == 0)
                {
                    EnabledFeatures = GetProductFeatures();
                }
                return enabledFeatures;
            }
            set
            {
                // A new list only replaces the old one, and only raises the event, when
                // SeveralUtils.ScrambledEquals reports that the two lists differ.
                if (!SeveralUtils.ScrambledEquals(value, enabledFeatures))
                {
                    // The event is raised before the field is assigned, so the old list is passed
                    // as the first argument.
                    OnKeyChanged?.Invoke(null, new LicenseChangedEventArgs(enabledFeatures, value));
                    enabledFeatures = value;
                }
            }
        }

        //ProductChecker features
        public EventHandler<LicenseChangedEventArgs> OnKeyChanged;
        /// <summary>
        /// Continuation of the polling task. It completes after the loop ends and the finish has
        /// been logged, so callers can wait on it after StopContinuousCheck.
        /// </summary>
        public Task CheckingTaskFinished;
        /// <summary>
        /// Continuation of the most recent SaveInstanceToKey run. Each call replaces it.
        /// </summary>
        public Task KeySavingingTaskFinished;

        public Product MyProduct;
        /// <summary>
        /// Passed by ref to EzKey.ReadDataFromKey on every poll, so the key layer can change it.
        /// The constructor passes it while it still holds its default value, false.
        /// </summary>
        public bool DrmIsStarted;
        /// <summary>
        /// Incremented once per poll, including the polls that find no key.
        /// </summary>
        int checkerIteration = 0;
        /// <summary>
        /// When true, CheckProductLicense skips the check that this instance is listed in
        /// WorkingApps.
        /// </summary>
        private bool keyBurnerMode;

        /// <summary>
        /// Set by CheckKeyAtStart. No shown code reads it.
        /// </summary>
        bool _productStatusChecked = false;
        /// <summary>
        /// Loop condition for the polling task. CheckKeyAtStart sets it to true and, for unusable
        /// keys, back to false. StopContinuousCheck, the finalizer and a failed
        /// SaveSerialBeforeInit clear it, and the loop exits at its next check.
        /// </summary>
        bool _continueCheckingHasp = false;

        /// <summary>
        /// Reads the key right away by building a new EzKey. This happens even when the other
        /// constructor later replaces that key with one supplied by the caller.
        /// </summary>
        public ProductChecker(Product _product = Product.EZAnything, long _appStartTime = 0)
        {
            MyProduct = _product;
            //Be carefull here, the first key readings would want to know 
            //which product is starting, that's why we have to have this.
            myKey = new EzKey(DrmIsStarted);

            // Zero is the marker for "no start time supplied", so the current UTC time becomes
            // this instance's identity.
            if (_appStartTime == 0)
            {
                AppStartTime = DateTime.UtcNow.ToFileTime();
            }
            else
            {
                AppStartTime = _appStartTime;
            }
        }

        /// <summary>
        /// Chains to the first constructor, which still builds and reads a key, and then replaces
        /// it with the supplied key. MakeCopy uses this path and keeps the original AppStartTime.
        /// </summary>
        public ProductChecker(Product _product, EzKey _key, long _appStartTime = 0, bool pKeyBurnerMode = false)
            : this(_product, _appStartTime)
        {
            myKey = _key;
            keyBurnerMode = pKeyBurnerMode;
        }

        /// <summary>
        /// Clears the polling flag when the checker is finalized. A running polling task references
        /// this object, so the task keeps it reachable while it runs.
        /// </summary>
        ~ProductChecker()
        {
            _continueCheckingHasp = false;
        }

        /// <summary>
        /// The copy shares AppStartTime, so in the key's slot lists it counts as the same app
        /// instance. Key burner mode is always turned off in the copy.
        /// </summary>
        public ProductChecker MakeCopy()
        {
            return new ProductChecker(MyProduct, myKey.MakeCopy(), AppStartTime, false);
        }
        /// <summary>
        /// Static, so it collects serials from all checkers in the process. SaveSerialBeforeInit
        /// adds to it, RemoveRecordFromKey removes from it, and UpdateOwnKeyRecord reasserts each
        /// serial in it.
        /// </summary>
        static List<string> SerialNumbers = new List<string>();

        /// <summary>
        /// Builds a fresh EzKey from this key's type, device id and KeyData, with its status left
        /// to that constructor. Returns null when no key is held.
        /// </summary>
        public EzKey KeyCopyWoStatus()
        {
            if (myKey != null)
            {
                // myKey.KeyData is passed as a reference. Whether EzKey copies it depends on that
                // constructor.
                EzKey _key = new EzKey(this.KeyType, DeviceId, myKey.KeyData);
                return _key;
            }
            else { return null; }
        }

        /// <summary>
        /// Reading EnabledFeatures before the import may fill it lazily and raise OnKeyChanged. The
        /// assignment after the import raises OnKeyChanged again only if the imported data changes
        /// the product's feature list.
        /// </summary>
        public EzKey.UpdateStatus ImportKeyData(EzKeyData _keyData)
        {
            List<int> oldFeatures = EnabledFeatures;
            EzKey.UpdateStatus importStatus = myKey.ImportKeyData(_keyData);
            EnabledFeatures = GetProductFeatures();
            List<int> newFeatures = EnabledFeatures;
            return importStatus;
        }

        /// <summary>
        /// Returns the status in a fixed order of precedence. A missing key wins. An empty feature
        /// list comes next. Time or use expiry follows, and the instance check comes last. For the
        /// middle cases it also stores the chosen status in the key.
        /// </summary>
        public EzKey.EzKeyStatus CheckProductLicense()
        {
            var keyStatus = myKey.KeyStatus;

            // A missing key returns at once, before UpdateKeyStatus could change the status.
            if (keyStatus == EzKey.EzKeyStatus.KeyMissing)
            {
                return myKey.KeyStatus;
            }

            myKey.UpdateKeyStatus();
            // EmptyKey is returned but not stored in the key, unlike the expiry statuses below.
            if (GetProductFeatures().Count == 0)
            {
                return EzKey.EzKeyStatus.EmptyKey;
            }

            // Time licenses compare the real UTC clock with ExpirationDate. For example, an
            // expiration 20 days away is under the 30-day margin and gives TimeNearExpire.
            if (Key_LicType == LicenseType.Time)
            {
                if (DateTime.UtcNow > myKey.KeyData.LicenseData.ExpirationDate)
                {
                    myKey.SetEzKeyStatus(EzKey.EzKeyStatus.TimeExpired);
                    return myKey.KeyStatus;
                }
                else if (DateTime.UtcNow.AddDays(30) > myKey.KeyData.LicenseData.ExpirationDate)
                {
                    // The near-expiry case returns early, so the instance check below is skipped
                    // for keys in their last 30 days.
                    myKey.SetEzKeyStatus(EzKey.EzKeyStatus.TimeNearExpire);
                    return myKey.KeyStatus;
                }
            }
            else if (Key_LicType == LicenseType.Use)
            {
                // Use licenses are expired only once the count passes the limit. For example, with
                // AppUsages 100, a count of 100 is still allowed and 101 is UseExpired.
                if (myKey.KeyData.TracingInfo.CurrentAppUsages > myKey.KeyData.LicenseData.AppUsages)
                {
                    myKey.SetEzKeyStatus(EzKey.EzKeyStatus.UseExpired);
                    return myKey.KeyStatus;
                }
                else if (myKey.KeyData.TracingInfo.CurrentAppUsages + 10 > myKey.KeyData.LicenseData.AppUsages)
                {
                    // The warning window is the last 10 uses. With AppUsages 100, any count from
                    // 91 to 100 gives UseNearExpired, since 91 + 10 > 100.
                    myKey.SetEzKeyStatus(EzKey.EzKeyStatus.UseNearExpired);
                    return myKey.KeyStatus;
                }
            }
            // Key burner mode and the constructor's default product both skip the slot check.
            if (!keyBurnerMode)
            {
                // While InstancesNumberStatus is Undefined, slot assignment has not been settled,
                // so a missing AppStartTime is not treated as a violation yet.
                if (myKey.KeyStatus != EzKey.EzKeyStatus.KeyMissing
                && MyProduct != Product.EZAnything
                && InstancesNumberStatus != EzKey.InstancesNumberVerificationStatus.Undefined
                && !myKey.KeyData.TracingInfo.WorkingApps.Contains(AppStartTime))
                {
                    myKey.SetEzKeyStatus(EzKey.EzKeyStatus.TooManyInstances);
                }
            }

            return myKey.KeyStatus;
        }

        /// <summary>
        /// Same retry as GetLicenses, but returns nothing. With causeEvent false it only reads the
        /// key.
        /// </summary>
        public void CheckLicense(bool causeEvent = true)
        {
            List<int> licenses = GetProductFeatures();
            // A single retry after Settings.ShorterRefreshRate, which blocks the calling thread,
            // covers a key that is not ready on the first read.
            if (licenses.IsEmpty())
            {
                Thread.Sleep(Settings.ShorterRefreshRate);
                licenses = GetProductFeatures();
            }
            // Assigning through the property raises OnKeyChanged only when the list actually
            // changed.
            if (causeEvent) EnabledFeatures = licenses;
            return;
        }

        /// <summary>
        /// Returns the feature list even when causeEvent is false, so callers can inspect it
        /// without touching EnabledFeatures or raising the event.
        /// </summary>
        public List<int> GetLicenses(bool causeEvent = true)
        {
            List<int> licenses = GetProductFeatures();
            if (licenses.IsEmpty())
            {
                Thread.Sleep(Settings.ShorterRefreshRate);
                licenses = GetProductFeatures();
            }
            if (causeEvent) EnabledFeatures = licenses;
            return licenses;
        }

        /// <summary>
        /// Returns feature ids for MyProduct, or an empty list when there is no key data, when the
        /// clock looks wrong, when the product is missing or when the status is not usable. Callers
        /// use an empty list as "nothing enabled".
        /// </summary>
        public List<int> GetProductFeatures()
        {
            List<int> productFeatures = new List<int>();

            // Key data is null when no key was read, so an empty list is returned.
            if (myKey.KeyData == null)
            {
                Console.WriteLine("Key is empty !!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
                Logger.Log("is empty !!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!", LogType.Warning);
                return productFeatures;
            }
            // LastKnownTime is stamped on the key as it is used. If it lies further in the future
            // than Settings.DefaultTimeSpan allows, the system clock is treated as wrong and no
            // features are granted.
            if (myKey.KeyData.TracingInfo.LastKnownTime > DateTime.UtcNow.Add(Settings.DefaultTimeSpan))
            {
                Console.WriteLine(String.Format("System time error {0} > {1} !!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!", myKey.KeyData.TracingInfo.LastKnownTime, DateTime.UtcNow));
                Logger.Log(String.Format("System time error {0} > {1} !!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!", myKey.KeyData.TracingInfo.LastKnownTime, DateTime.UtcNow), LogType.Warning);
                return productFeatures;
            }

            // Licenses maps each product to its feature ids. A product that is not in the map gets
            // no features.
            Dictionary<Product, List<int>> licenses = myKey.KeyData.LicenseData.Licenses;


            if (licenses != null)
            {
                if (licenses.ContainsKey(MyProduct))
                {
                    // This is the key data's own list object, not a copy, so a caller that changes
                    // the returned list changes the key data.
                    productFeatures = licenses[MyProduct];
                }
            }


            // Only Ok, TimeNearExpire and UseNearExpired grant features. Any other status, such as
            // TimeExpired, TooManyInstances or KeyMissing, gives a new empty list while leaving
            // the key's list untouched.
            if (ProductStatus != EzKey.EzKeyStatus.Ok && ProductStatus != EzKey.EzKeyStatus.TimeNearExpire && ProductStatus != EzKey.EzKeyStatus.UseNearExpired && productFeatures.Count > 0)
            {
                productFeatures = new List<int>(0);
            }

            return productFeatures;
        }

        /// <summary>
        /// Runs the first full status check, shows one message matching the result and, for usable
        /// keys, registers this instance on the key. The result tells the caller whether
        /// StartContinuousCheck should run.
        /// </summary>
        public bool CheckKeyAtStart()
        {
            _productStatusChecked = true;
            _continueCheckingHasp = true;
            // The status is refreshed before EnabledFeatures is read, because GetProductFeatures
            // filters on that status.
            myKey.UpdateKeyStatus();

            // Reading EnabledFeatures loads it lazily if it is empty. An empty result overrides
            // whatever status UpdateKeyStatus set.
            if (EnabledFeatures.Count == 0)
            {
                myKey.SetEzKeyStatus(EzKey.EzKeyStatus.EmptyKey);
            }

            // Messages are shown only when the WPF main window exists. Invoke blocks until the
            // user closes the box, while the two expired cases use BeginInvoke and do not wait.
            switch (ProductStatus)
            {
                case EzKey.EzKeyStatus.EmptyKey:
                    // Only an empty hardware key stops polling. An empty software key keeps
                    // polling, so a key inserted later can still be picked up.
                    if (myKey.KeyType == EzKey.EzKeyType.Hardware)
                    {
                        _continueCheckingHasp = false;
                    }
                    break;
                case EzKey.EzKeyStatus.KeyMissing:
                    // A missing key stops polling, so no later key insertion is detected.
                    if (Application.Current.MainWindow != null)
                        Application.Current.Dispatcher.Invoke((Action)(() =>
                            {
                                DXMessageBox.Show("Cannot validate license. (PRC0002)", "Invalid License", MessageBoxButton.OK, MessageBoxImage.Error);
                            }));
                    // DataCorrupt below stops polling the same way.
                    _continueCheckingHasp = false;
                    break;
                case EzKey.EzKeyStatus.DataCorrupt:
                    if (Application.Current.MainWindow != null)
                        Application.Current.Dispatcher.Invoke((Action)(() => { DXMessageBox.Show("Key data error. (PRC0003)", "Invalid License", MessageBoxButton.OK, MessageBoxImage.Error); }));
                    _continueCheckingHasp = false;
                    break;
                case EzKey.EzKeyStatus.InvalidLicense:
                    // Invalid and expired licenses leave _continueCheckingHasp true, so polling
                    // continues and can pick up a replaced or renewed key.
                    if (Application.Current.MainWindow != null) Application.Current.Dispatcher.Invoke((Action)(() => { DXMessageBox.Show("License invalid. (PRC0004)", "Invalid License", MessageBoxButton.OK, MessageBoxImage.Error); }));
                    break;
                case EzKey.EzKeyStatus.TimeExpired:
                    // BeginInvoke queues the message and returns, so startup continues without
                    // waiting for the user.
                    if (Application.Current.MainWindow != null) Application.Current.Dispatcher.BeginInvoke(new Action(() => { DXMessageBox.Show("License has expired. Please contact CalvoMex to renew. (PRC0005)", "Expired License", MessageBoxButton.OK, MessageBoxImage.Error); }), null);
                    break;
                case EzKey.EzKeyStatus.UseExpired:
                    if (Application.Current.MainWindow != null) Application.Current.Dispatcher.BeginInvoke(new Action(() => { DXMessageBox.Show("License has expired. Please contact CalvoMex to renew. (PRC0007)", "Expired License", MessageBoxButton.OK, MessageBoxImage.Error); }), null);
                    break;
                case EzKey.EzKeyStatus.TimeNearExpire:
                    // The days-left text is computed from the key's LastKnownTime before this
                    // method updates it.
                    if (Application.Current.MainWindow != null)
                        Application.Current.Dispatcher.Invoke((Action)(() => { DXMessageBox.Show($"You have {Key_DaysLeft_string} days left. Please contact CalvoMex for a new key.", "Key Expiring", MessageBoxButton.OK, MessageBoxImage.Warning); }));
                    // Stamping LastKnownTime with the current time feeds the clock check in
                    // GetProductFeatures and the days-left count. The TracingInfo object itself is
                    // then handed to SaveInstanceToKey.
                    myKey.KeyData.TracingInfo.LastKnownTime = DateTime.UtcNow;
                    SaveInstanceToKey(myKey.KeyData.TracingInfo);
                    break;
                case EzKey.EzKeyStatus.UseNearExpired:
                    if (Application.Current.MainWindow != null)
                        Application.Current.Dispatcher.Invoke((Action)(() => { DXMessageBox.Show(Key_RemainingUsages_string + " uses remaining. Please contact CalvoMex soon to renew. (PRC0008)", "Key Expiring", MessageBoxButton.OK, MessageBoxImage.Warning); }));
                    myKey.KeyData.TracingInfo.LastKnownTime = DateTime.UtcNow;
                    SaveInstanceToKey(myKey.KeyData.TracingInfo);
                    break;
                // Covers Ok and any other status, including TooManyInstances. Registration runs on
                // a background task, so the slot result may arrive after this method returns.
                default:
                    SaveInstanceToKey(myKey.KeyData.TracingInfo);
                    break;
            }

            Logger.Log("CheckKeyAtStart finished.");
            return _continueCheckingHasp;
        }

        /// <summary>
        /// Registers a device serial in a free device slot, or takes over an occupied one through
        /// the waiting-line protocol. For any product other than the constructor's default, it only
        /// reports whether AppStartTime is already in WorkingApps. An empty serial returns false.
        /// </summary>
        public bool SaveSerialBeforeInit(string _serialNumber)
        {
            bool itemSet = false;

            if (_serialNumber.IsEmpty())
            {
                return false;
            }

            // Other products register through SaveInstanceToKey, not by serial. This check assumes
            // KeyData is present.
            if (MyProduct != Product.EZAnything)
            {//for another product than EZAnything we directly check if this AppStartTime is found in the non null key
                if (myKey.KeyData.TracingInfo.WorkingApps.Contains(AppStartTime))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            // Works on a copy of the tracing data, which is written back only through WriteToKey.
            TracingInformation tracingInfo = new TracingInformation(myKey.KeyData);

            // The two device lists are indexed in parallel, so unequal lengths make every slot
            // invalid and both lists are emptied.
            if (tracingInfo.ConnectedDevices.Count != tracingInfo.WaitingLineDevices.Count)
            {
                tracingInfo.ConnectedDevices.Clear(); //some security in the rare case when there is a bad key format ( that will soon be canceled by the corrupted license)
                tracingInfo.WaitingLineDevices.Clear();
            }

            // Dropping entries with an empty serial, and any earlier entry for this serial, frees
            // their slots. Re-registering the same serial therefore never takes two slots.
            if (tracingInfo.ConnectedDevices?.Count > 0)
            {
                tracingInfo.ConnectedDevices.RemoveAll(d => { return d.Value == ""; });
                tracingInfo.ConnectedDevices.RemoveAll(d => { return d.Value == _serialNumber; });
            }
            if (tracingInfo.WaitingLineDevices?.Count > 0)
            {
                tracingInfo.WaitingLineDevices.RemoveAll(d => { return d.Value == ""; });
                tracingInfo.WaitingLineDevices.RemoveAll(d => { return d.Value == _serialNumber; });
            }

            // For example, with DevicesNumber 2 and ConnectedDevices holding one real serial and
            // one empty one, the cleanup leaves 1 entry, and 1 < 2 means the device is added
            // directly.
            if (tracingInfo.ConnectedDevices.Count < myKey.KeyData.LicenseData.DevicesNumber)
            {
                //NORMALLY the add finds a free instance here since there is none with myData.serialNumber 
                tracingInfo.ConnectedDevices.Add(new KeyValuePair<long, string>(AppStartTime, _serialNumber));
                tracingInfo.WaitingLineDevices.Add(new KeyValuePair<long, string>(AppStartTime, _serialNumber));
                myKey.WriteToKey(tracingInfo);
                itemSet = true;
            }
            else
            {
                // Stays 0 unless a slot is taken over. Zero is never a real start time, because
                // the constructor replaces a zero AppStartTime.
                long removeApp = 0;

                // Slots are tried in order until one claim survives.
                for (int myLoop = 0; myLoop < tracingInfo.ConnectedDevices.Count; myLoop++)
                {
                    tracingInfo.WaitingLineDevices[myLoop] = new KeyValuePair<long, string>(AppStartTime, _serialNumber); //saving to WaitingLineDevices the current device and app
                    myKey.WriteToKey(tracingInfo);
                    // The pause gives the slot's current holder time to rewrite its own waiting
                    // entry through UpdateOwnKeyRecord. If it does, this claim is overwritten and
                    // the next slot is tried.
                    Thread.Sleep(Settings.DoubleRefreshRate);
                    // The key is read again from scratch, so the check below sees what other
                    // instances have written, not the local copy.
                    myKey = new EzKey(DrmIsStarted);
                    tracingInfo = new TracingInformation(myKey.KeyData);
                    if (tracingInfo.WaitingLineDevices[myLoop].Value == _serialNumber) //if WaitingLineDevices still have our , we steal the slot, the ConnectedDevices[myLoop].Serial is set as free 
                    {
                        removeApp = tracingInfo.ConnectedDevices[myLoop].Key; //save the ConnectedDevices[myLoop].Serial cas we will un save it in ConnectedDevices
                        tracingInfo.ConnectedDevices[myLoop] = new KeyValuePair<long, string>(AppStartTime, _serialNumber); //store our device and APP
                        Console.WriteLine("An app '" + removeApp + "' has been deleted from the key and this one '" + AppStartTime + "' is set there.");
                        Logger.Log(String.Format("An app {0} has been deleted from the key and this one {1} is saved there.", removeApp, AppStartTime), LogType.Info);
                        break;
                    }
                }
                // After a takeover, every other entry keyed by the displaced app's start time is
                // removed from both lists before writing.
                if (removeApp != 0)
                {//when a slot is stolen we have to confirm it
                    tracingInfo.ConnectedDevices.RemoveAll(d => { return d.Key == removeApp; }); // If the serial already exists, removing the old one.
                    tracingInfo.WaitingLineDevices.RemoveAll(d => { return d.Key == removeApp; }); // If the serial already exists, removing the old one.
                    myKey.WriteToKey(tracingInfo);
                    tracingInfo = new TracingInformation(myKey.KeyData);
                    itemSet = true;
                }
            }

            // No free slot and no slot taken over. The instance is marked TooManyInstances,
            // polling is turned off and the user is told on the UI thread.
            if (!itemSet)
            {//if we didn't record the device, something is wrong 
                myKey.SetEzKeyStatus(EzKey.EzKeyStatus.TooManyInstances);
                _continueCheckingHasp = false;
                Application.Current.Dispatcher.Invoke((Action)(() =>
                {
                    Logger.Log(String.Format("The device {0} has found no place in the key and can't initialize.", _serialNumber), LogType.Info);
                    DXMessageBox.Show("License limit exceeded. Please check if there are any other instances of this software running. For further assistance, contact support@vendor.example.", "Too many instances", MessageBoxButton.OK, MessageBoxImage.Error);
                }));
            }
            else
            {
                Logger.Log(String.Format("New device {0} has been set into the key.", _serialNumber), LogType.Info);
                // Added to the process-wide list so UpdateOwnKeyRecord keeps reasserting this
                // serial.
                SerialNumbers.Add(_serialNumber);
            }

            return itemSet;
        }

        /// <summary>
        /// Starts the background polling loop and returns at once. The loop runs until
        /// _continueCheckingHasp is false and holds EzKey.AllKeysLock for each whole iteration,
        /// including its sleep.
        /// </summary>
        public void StartContinuousCheck()
        {
            int myKeyAppUsages = 0;
            // myKeyType is the loop's own record of a pending key switch. It starts at Default and
            // is changed only inside the branches below, including inside the prompt's lambda.
            Task continuousCheckingTask = Task.Run(() =>
                {
                    EzKeyData tmpKeyData;
                    EzKey.EzKeyType myKeyType = EzKey.EzKeyType.Default;
                    EzKey.EzKeyType tmpKeyType = myKey.KeyType;
                    if (myKey.KeyData != null)
                    {
                        myKeyAppUsages = myKey.KeyData.LicenseData.AppUsages;
                        tmpKeyData = new EzKeyData(myKey.KeyData);
                    }
                    List<int> oldEnabledFeatures = EnabledFeatures;
                    int myKeyInstancesNumber;

                    // StopContinuousCheck called from inside the loop takes effect only at this
                    // check, after the current iteration has finished and slept.
                    while (_continueCheckingHasp)
                    {
                        lock (EzKey.AllKeysLock)
                        {
                            EzKey.LoginStatusType myLoginStatus;
                            tmpKeyType = EzKey.EzKeyType.Default;
                            tmpKeyData = null;
                            int tmpDeviceId;
                            // The instance count is taken from the key data held before this
                            // poll's read, with 0 when any part of that data is null.
                            myKeyInstancesNumber = myKey?.KeyData?.LicenseData?.InstancesNumber ?? 0;
                            // Reads whichever key is present now, hardware or software, without
                            // replacing myKey. The branches below decide whether to adopt the new
                            // data.
                            EzKey.ReadDataFromKey(ref tmpKeyType, out tmpKeyData, out tmpDeviceId, out myLoginStatus, ref DrmIsStarted);
                            myKey.LoginStatus = myLoginStatus;
                            myKey.UpdateKeyStatus();
                            int tmpWorkingApps = tmpKeyData?.TracingInfo?.WorkingApps?.Count ?? 0;
                            int myKeyWorkingApps = myKey.KeyData?.TracingInfo?.WorkingApps?.Count ?? 0;
                            // No data on either side, or no registered apps on either side, counts
                            // as "no key". Features are cleared and OnKeyChanged is raised on
                            // every such poll, because oldEnabledFeatures is not updated in this
                            // branch.
                            if ((tmpKeyData == null && myKey.KeyData == null) || (tmpWorkingApps == 0 && myKeyWorkingApps == 0))
                            {// the first condition is when we have no key at all (software and hardware) and the "tmpKeyData == null" condition is when a key has been removed from usb
                                myKey.KeyType = tmpKeyType;
                                myKey.DeviceId = 0;
                                EnabledFeatures = new List<int>();
                                OnKeyChanged?.Invoke(null, new LicenseChangedEventArgs(oldEnabledFeatures, EnabledFeatures));
                                checkerIteration++;
                                Thread.Sleep(Settings.RefreshRate);
                                continue;
                            }
                            string keyEvalLog = "";
                            if (myKey.KeyType != tmpKeyType) //this condition is a resume of all the possibilities that will we treated after
                            {//can happen only if tmpKeyData != null
                                keyEvalLog = "---new KeyType: " + tmpKeyType + " ---\n---old KeyType: " + myKey.KeyType + " ---\n";
                                keyEvalLog += "--- CurrentAppUsages: " + (myKey.KeyData?.TracingInfo?.CurrentAppUsages ?? 0) + " ---\n";
                                keyEvalLog += "--- AppStartTime: " + AppStartTime + " ---\n";
                                for (int loopWorkingApps = 0; loopWorkingApps < myKey.KeyData?.TracingInfo?.WorkingApps?.Count; loopWorkingApps++)
                                {
                                    keyEvalLog += "--- WorkingApps[" + loopWorkingApps + "]: " + myKey.KeyData?.TracingInfo?.WorkingApps?[loopWorkingApps] + " ---\n";
                                }
                            }

                            // First switch case: the held key was hardware and the read found
                            // software, so the dongle was removed and the software key takes over
                            // without asking.
                            if (myKey.KeyType == EzKey.EzKeyType.Hardware
                                && myKeyType == EzKey.EzKeyType.Default
                                && tmpKeyType == EzKey.EzKeyType.Software)  // this condition may be unnecessary
                            {//hardware key removed from hardware key port
                                myKeyType = EzKey.EzKeyType.Default;
                                myKey.KeyType = EzKey.EzKeyType.Software;
                                InstancesNumberStatus = EzKey.InstancesNumberVerificationStatus.Undefined;
                                if (tmpKeyData != null)
                                {
                                    int tmpUsages = tmpKeyData.TracingInfo.CurrentAppUsages;

                                    // The current slot list is carried over only if the new
                                    // license allows at least that many instances. For example,
                                    // InstancesNumber 3 with 2 working apps keeps both. With
                                    // InstancesNumber 1, only this app is registered.
                                    if (myKey.KeyData?.TracingInfo != null && tmpKeyData.LicenseData.InstancesNumber >= myKey.KeyData.TracingInfo.WorkingApps.Count)
                                    {
                                        tmpKeyData.TracingInfo = new TracingInformation(myKey.KeyData.TracingInfo);
                                    }
                                    else
                                    {
                                        // A fresh tracing record lists only this instance, in both
                                        // parallel lists, so the lengths stay equal.
                                        tmpKeyData.TracingInfo = new TracingInformation();
                                        tmpKeyData.TracingInfo.WorkingApps.Add(AppStartTime);
                                        tmpKeyData.TracingInfo.WaitingLineApps.Add(AppStartTime);
                                    }

                                    // The usage counter always comes from the key just read, even
                                    // when the slot lists come from the old key.
                                    tmpKeyData.TracingInfo.CurrentAppUsages = tmpUsages;
                                    tmpKeyData.TracingInfo.LastKnownTime = DateTime.UtcNow;
                                    myKeyInstancesNumber = tmpKeyData.LicenseData.InstancesNumber;
                                    myKey.DeviceId = tmpKeyData.LicenseData.KeyId;
                                    myKey.KeyData = tmpKeyData;
                                    myKey.WriteToKey(tmpKeyData.TracingInfo);
                                    InstancesNumberStatus = EzKey.InstancesNumberVerificationStatus.Checked;
                                }
                                else
                                {
                                    myKey.KeyData = new EzKeyData();
                                    myKey.DeviceId = 0;
                                }
                                // The setter already raises OnKeyChanged on a change. The explicit
                                // call below raises it again even when the lists are equal.
                                EnabledFeatures = GetProductFeatures();
                                OnKeyChanged?.Invoke(null, new LicenseChangedEventArgs(oldEnabledFeatures, EnabledFeatures));
                                oldEnabledFeatures = EnabledFeatures;
                            }
                            else if (myKey.KeyType == EzKey.EzKeyType.Software
                                     && myKeyType == EzKey.EzKeyType.Default
                                     && tmpKeyType == EzKey.EzKeyType.Hardware)
                            {//hardware key inserted instead of old software one
                                // Second switch case: software was held and hardware was found.
                                // The user is asked on the UI thread, and Invoke keeps this task,
                                // and the lock, waiting until the prompt is answered.
                                Application.Current.Dispatcher.Invoke((Action)(() =>
                                {
                                    // On Yes, the hardware data is adopted with the same
                                    // carry-over rules as the software case above, and
                                    // InstancesNumberStatus passes through Undefined to Checked.
                                    if (DXMessageBox.Show("A key was found. Should the app use it?", "New key found", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                                    {
                                        InstancesNumberStatus = EzKey.InstancesNumberVerificationStatus.Undefined;
                                        myKeyType = EzKey.EzKeyType.Default;
                                        int tmpUsages = tmpKeyData.TracingInfo.CurrentAppUsages;

                                        if (myKey.KeyData?.TracingInfo != null && tmpKeyData.LicenseData.InstancesNumber >= myKey.KeyData.TracingInfo.WorkingApps.Count)
                                        {
                                            tmpKeyData.TracingInfo = new TracingInformation(myKey.KeyData.TracingInfo);
                                        }
                                        else
                                        {
                                            tmpKeyData.TracingInfo = new TracingInformation();
                                            tmpKeyData.TracingInfo.WorkingApps.Add(AppStartTime);
                                            tmpKeyData.TracingInfo.WaitingLineApps.Add(AppStartTime);
                                        }
                                        tmpKeyData.TracingInfo.CurrentAppUsages = tmpUsages;
                                        tmpKeyData.TracingInfo.LastKnownTime = DateTime.UtcNow;
                                        myKeyInstancesNumber = tmpKeyData.LicenseData.InstancesNumber;
                                        myKey.KeyType = EzKey.EzKeyType.Hardware;
                                        myKey.DeviceId = tmpKeyData.LicenseData.KeyId;
                                        myKey.KeyData = tmpKeyData;
                                        myKey.WriteToKey(tmpKeyData.TracingInfo);
                                        EnabledFeatures = GetProductFeatures();
                                        oldEnabledFeatures = EnabledFeatures;

                                        InstancesNumberStatus = EzKey.InstancesNumberVerificationStatus.Checked;

                                        EnabledFeatures = GetProductFeatures();

                                        OnKeyChanged?.Invoke(null, new LicenseChangedEventArgs(oldEnabledFeatures, EnabledFeatures));
                                        oldEnabledFeatures = EnabledFeatures;
                                    }
                                    else
                                    {
                                        // On No, both myKey.KeyType and myKeyType become Software.
                                        // The next poll then matches neither switch case, so the
                                        // user is not asked again while the dongle stays inserted.
                                        myKey.KeyType = myKeyType = EzKey.EzKeyType.Software; //Not using hardware key at all.
                                    }
                                }));
                            }
                            else if (myKey.KeyType == EzKey.EzKeyType.Hardware
                                     && myKeyType == EzKey.EzKeyType.Software
                                     && tmpKeyType == EzKey.EzKeyType.Software)
                            {
                                // Third switch case: the held key is marked hardware, the pending
                                // type is Software and the read found software, so the software
                                // key is adopted and its KeyId becomes the device id.
                                myKeyType = EzKey.EzKeyType.Default;
                                myKey.KeyType = EzKey.EzKeyType.Software; //Not using hardware key at all.
                                myKey.DeviceId = tmpKeyData.LicenseData.KeyId;
                            }
                            // Any status change from this poll's reads and switches updates
                            // EnabledFeatures and raises OnKeyChanged once.
                            EzKey.EzKeyStatus prevProductStatus = myKey.KeyStatus;
                            myKey.UpdateKeyStatus();
                            if (prevProductStatus != myKey.KeyStatus)
                            {//when the status has changed we copy key to global variables if needed
                                EnabledFeatures = GetProductFeatures();
                                OnKeyChanged?.Invoke(null, new LicenseChangedEventArgs(oldEnabledFeatures, EnabledFeatures));
                                oldEnabledFeatures = EnabledFeatures;
                            }
                            // Too many instances ends polling after this iteration and removes all
                            // licenses from the in-memory key data, so GetProductFeatures returns
                            // an empty list from then on.
                            if (myKey.KeyStatus == EzKey.EzKeyStatus.TooManyInstances)
                            {
                                StopContinuousCheck();
                                myKey.KeyData.RemoveAllLicenses();
                                EnabledFeatures = GetProductFeatures();
                                OnKeyChanged?.Invoke(null, new LicenseChangedEventArgs(oldEnabledFeatures, EnabledFeatures));
                                oldEnabledFeatures = EnabledFeatures;
                                myKeyInstancesNumber = tmpKeyData.LicenseData.InstancesNumber;
                            }
                            checkerIteration++;
                            Thread.Sleep(Settings.RefreshRate);
                        }
                    }
                });
            // ContinueWith runs after the task ends for any reason, so the finish is logged even
            // if the loop throws.
            CheckingTaskFinished = continuousCheckingTask.ContinueWith(t => Logger.Log("continuousCheckingTask finished."));
        }

        /// <summary>
        /// Only clears the flag. The loop exits at its next check, after the current iteration's
        /// sleep.
        /// </summary>
        public void StopContinuousCheck()
        {
            _continueCheckingHasp = false;
        }

        /// <summary>
        /// Registers AppStartTime in a WorkingApps slot on a background task, for any product
        /// except the constructor's default, which uses device serials instead. The result reaches
        /// InstancesNumberStatus and the key status, not the caller.
        /// </summary>
        private void SaveInstanceToKey(TracingInformation _tracingInfo)
        {
            // CheckKeyAtStart returns before this task finishes. Callers that need the result can
            // wait on KeySavingingTaskFinished.
            Task keySavingingTask = Task.Run(() =>
            {
                if (MyProduct != Product.EZAnything)
                {
                    Logger.Log(String.Format(" The app {0} has started to check the key.", AppStartTime.ToString()), LogType.Info);
                    // Unequal parallel lists are treated as invalid slot data and reset. Because
                    // CheckKeyAtStart passes the key's own TracingInfo, this clears the in-memory
                    // key data too. That reset is also the point where the usage counter is
                    // raised.
                    if (_tracingInfo.WorkingApps.Count != _tracingInfo.WaitingLineApps.Count)
                    {
                        _tracingInfo.WorkingApps.Clear();
                        _tracingInfo.WaitingLineApps.Clear();
                        _tracingInfo.LastKnownTime = DateTime.UtcNow;
                        // AppUsesCounterIncreased limits the counter to one increase per key
                        // object, even if both increase paths run.
                        if (!myKey.AppUsesCounterIncreased)
                        {
                            _tracingInfo.CurrentAppUsages++;
                            myKey.AppUsesCounterIncreased = true;
                            Console.WriteLine("Current AppUsages is increased");
                            Logger.Log("Current AppUsages is increased", LogType.Info);
                        }
                    }

                    TracingInformation tracingInfo = new TracingInformation(_tracingInfo);

                    // A free slot is taken directly, and both lists are extended together.
                    if (tracingInfo.WorkingApps.Count < myKey.KeyData.LicenseData.InstancesNumber)
                    {
                        tracingInfo.WorkingApps.Add(AppStartTime);
                        tracingInfo.WaitingLineApps.Add(AppStartTime);
                        myKey.WriteToKey(tracingInfo);
                        InstancesNumberStatus = EzKey.InstancesNumberVerificationStatus.Checked;
                        Logger.Log(String.Format("The app {0} has been saved in the key.", AppStartTime.ToString()), LogType.Info);
                    }
                    else // can't find an empty instance, we have to steal one
                    {
                        // Only slots that exist and are within the license are tried. For example,
                        // 4 working apps with InstancesNumber 3 gives 3 attempts.
                        int myInstancesStart = Math.Min(tracingInfo.WorkingApps.Count, myKey.KeyData.LicenseData.InstancesNumber);
                        for (int myLoop = 0; myLoop < myInstancesStart; myLoop++)
                        {
                            Logger.Log(String.Format("Trying to use slot {0} containing an app {1}.", myLoop, tracingInfo.WaitingLineApps[myLoop].ToString()), LogType.Info);
                            // Writing the claim into the waiting entry comes first. The holder's
                            // UpdateOwnKeyRecord restores its own value there if it is still
                            // alive.
                            tracingInfo.WaitingLineApps[myLoop] = AppStartTime;
                            // Using the instance is saving it for software key and writing it for a hardware key (If Entered Pin is Okay)                                                                                                                               
                            myKey.WriteToKey(tracingInfo);
                            // Leave time for the ConnectedDevices_SerialNumber[myLoop] device to take its place back in a possible simulataneous writting
                            Thread.Sleep(Settings.DoubleRefreshRate);
                            // Getting the first instance not taken by someone else is this is a hardware key
                            if (KeyType == EzKey.EzKeyType.Hardware)
                            {
                                EzKeyData tmpKeyData;
                                EzKey.LoginStatusType tmpLoginStatus;
                                int beginningInstance;
                                // A hardware key is read again from HASP memory, with one retry if
                                // the first read fails, so the check below sees other instances'
                                // writes.
                                HaspStatus status = EzKey.ReadKeyDataFromHaspMemory(out tmpKeyData, out beginningInstance, out tmpLoginStatus);
                                if (status != HaspStatus.StatusOk)
                                {
                                    status = EzKey.ReadKeyDataFromHaspMemory(out tmpKeyData, out beginningInstance, out tmpLoginStatus);
                                }
                                myKey.LoginStatus = tmpLoginStatus;
                                if (status == HaspStatus.StatusOk)
                                {
                                    tracingInfo = new TracingInformation(tmpKeyData.TracingInfo);
                                    tracingInfo.LastKnownTime = DateTime.UtcNow;
                                    if (!myKey.AppUsesCounterIncreased)
                                    {
                                        tracingInfo.CurrentAppUsages++;
                                        myKey.AppUsesCounterIncreased = true;
                                    }
                                }
                            }
                            else if (KeyType == EzKey.EzKeyType.Software)
                            {
                                // A software key is read back from the tracing file for the same
                                // reason.
                                tracingInfo = DRM_Utils.ReadTracingFile();
                            }

                            // The claim survived the wait, so the slot's previous app is displaced
                            // by writing AppStartTime into WorkingApps.
                            if (tracingInfo.WaitingLineApps[myLoop] == AppStartTime)
                            {
                                Logger.Log(String.Format("An app {0} has been deleted from the key and this one {1} is saved there.", tracingInfo.WorkingApps[myLoop].ToString(), AppStartTime.ToString()), LogType.Info);
                                tracingInfo.WorkingApps[myLoop] = AppStartTime;
                                myKey.WriteToKey(tracingInfo);
                                InstancesNumberStatus = EzKey.InstancesNumberVerificationStatus.Checked;
                                break; // We could take an instance
                            }
                            else // The slot has been taken by another app
                            {
                                Logger.Log(String.Format("The app {0} has taken its slot back.", tracingInfo.WaitingLineApps[myLoop].ToString()), LogType.Info);                          
                            }
                        }
                    }
                    // Also reached after a direct add, which has already set Checked. Otherwise no
                    // slot was won, and the status becomes TooManyInstances.
                    if (InstancesNumberStatus != EzKey.InstancesNumberVerificationStatus.Checked)
                    {
                        InstancesNumberStatus = EzKey.InstancesNumberVerificationStatus.Failed;
                        myKey.SetEzKeyStatus(EzKey.EzKeyStatus.TooManyInstances);
                        // Only the log call is marshalled to the UI thread. No message box is
                        // shown here.
                        Application.Current.Dispatcher.Invoke((Action)(() =>
                        {
                            Logger.Log(String.Format("This app {0} has found no place in the key.", AppStartTime.ToString()), LogType.Info);
                        }));
                    }
                }
            });
            // Replaced on every call, so it tracks only the latest registration.
            KeySavingingTaskFinished = keySavingingTask.ContinueWith(t => Logger.Log("keySavingingTask finished."));
        }
        /// <summary>
        /// Takes this instance off the key and writes the whole KeyData back. For the constructor's
        /// default product the serial is removed. For other products AppStartTime is removed and
        /// the serial argument is ignored.
        /// </summary>
        public void RemoveRecordFromKey(String _serialNumber = "")
        {
            // With the default argument "", both removal calls drop only entries whose serial is
            // empty.
            if (MyProduct == Product.EZAnything)
            {
                SerialNumbers.Remove(_serialNumber);
                if (myKey.KeyData.TracingInfo.ConnectedDevices?.Count > 0)
                {
                    myKey.KeyData.TracingInfo.ConnectedDevices.RemoveAll(d => { return d.Value == ""; });
                    myKey.KeyData.TracingInfo.ConnectedDevices.RemoveAll(d => { return d.Value == _serialNumber; });
                    Logger.Log(String.Format("The device {0} is removed from the key.", _serialNumber), LogType.Info);
                }
                if (myKey.KeyData.TracingInfo.WaitingLineDevices?.Count > 0)
                {
                    myKey.KeyData.TracingInfo.WaitingLineDevices.RemoveAll(d => { return d.Value == ""; });
                    myKey.KeyData.TracingInfo.WaitingLineDevices.RemoveAll(d => { return d.Value == _serialNumber; });
                }
            }
            else
            {
                // Entries equal to 0 are dropped along with this app's start time, so empty slots
                // do not hold places.
                if (myKey.KeyData != null)
                {
                    if (myKey.KeyData.TracingInfo.WorkingApps?.Count > 0)
                    {
                        myKey.KeyData.TracingInfo.WorkingApps.RemoveAll(app => { return app == 0; });
                        myKey.KeyData.TracingInfo.WorkingApps.RemoveAll(app => { return app == AppStartTime; });
                        Logger.Log(String.Format("The app {0} is removed from the key.", AppStartTime.ToString()), LogType.Info);
                    }
                    if (myKey.KeyData.TracingInfo.WaitingLineApps?.Count > 0)
                    {
                        myKey.KeyData.TracingInfo.WaitingLineApps.RemoveAll(app => { return app == 0; });
                        myKey.KeyData.TracingInfo.WaitingLineApps.RemoveAll(app => { return app == AppStartTime; });
                    }
                }
            }
            // This write runs on both branches and does not check whether KeyData is null.
            myKey.WriteToKey(myKey.KeyData);
        }

        /// <summary>
        /// Heartbeat for held slots: it reasserts this instance's claim in each waiting entry so
        /// that a competing instance's takeover attempt fails. A competitor gives up only if this
        /// rewrite reaches the key during its DoubleRefreshRate wait. Returns true only when
        /// something was rewritten.
        /// </summary>
        public bool UpdateOwnKeyRecord()
        {
            bool itemSet = false;

            // Only usable statuses refresh the record. Any other status returns false without
            // writing.
            if (myKey.KeyStatus != EzKey.EzKeyStatus.Ok && myKey.KeyStatus != EzKey.EzKeyStatus.TimeNearExpire && myKey.KeyStatus != EzKey.EzKeyStatus.UseNearExpired)
            {
                Logger.Log(String.Format("{0}!= EzKeyStatus.Ok !!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!", myKey.KeyStatus.ToString()), LogType.Warning);
                return itemSet;
            }

            // LastKnownTime is stamped on the copy but reaches the key only when itemSet causes a
            // write.
            TracingInformation tracingInfo = new TracingInformation(myKey.KeyData.TracingInfo);
            tracingInfo.LastKnownTime = DateTime.UtcNow;

            if (MyProduct == Product.EZAnything)
            {
                // Every serial registered in this process is checked against every device slot.
                for (int mySerLoop = 0; mySerLoop < SerialNumbers.Count; mySerLoop++)
                {
                    for (int myLoop = 0; myLoop < tracingInfo.ConnectedDevices.Count; myLoop++)
                    {
                        // Padding with (0, "") keeps the waiting list at least as long as the
                        // connected list, so indexing by slot is valid. The padding alone also
                        // forces a write.
                        if (tracingInfo.WaitingLineDevices.Count <= myLoop)
                        {
                            tracingInfo.WaitingLineDevices.Add(new KeyValuePair<long, string>(0, ""));
                            itemSet = true;
                        }

                        // A slot holding our serial whose waiting entry shows another serial means
                        // a takeover is in progress, and it is reclaimed.
                        if (tracingInfo.ConnectedDevices[myLoop].Value == SerialNumbers[mySerLoop])
                        {
                            if (tracingInfo.WaitingLineDevices[myLoop].Value != SerialNumbers[mySerLoop])
                            {
                                Logger.Log(String.Format("An device {0} has tried to take our place in the key.", tracingInfo.WaitingLineDevices[myLoop].Value), LogType.Info);
                                tracingInfo.WaitingLineDevices[myLoop] = new KeyValuePair<long, string>(AppStartTime, SerialNumbers[mySerLoop]);
                                itemSet = true;
                            }
                        }
                    }
                }
            }
            else
            {
                bool ourInstanceExists = false;
                // Only slots within the licensed count are checked, the same bound
                // SaveInstanceToKey uses when taking slots.
                int myInstancesStart = Math.Min(tracingInfo.WorkingApps.Count, myKey.KeyData.LicenseData.InstancesNumber);
                for (int myLoop = 0; myLoop < myInstancesStart; myLoop++)
                {
                    // The same reclaiming step as for devices, using AppStartTime as the identity.
                    if (tracingInfo.WorkingApps[myLoop] == AppStartTime)
                    {
                        ourInstanceExists = true;
                        if (tracingInfo.WaitingLineApps[myLoop] != AppStartTime)
                        {
                            Logger.Log(String.Format("An app {0} has tried to take our place in the key.", tracingInfo.WaitingLineApps[myLoop].ToString()), LogType.Info);
                            tracingInfo.WaitingLineApps[myLoop] = AppStartTime;
                            itemSet = true;
                        }
                    }
                }
                // Our start time is gone from every checked slot, so another instance has taken
                // it. The instance marks the key missing, tells the user it runs in Viewer Mode
                // and stops polling.
                if (!ourInstanceExists)
                {
                    Logger.Log(String.Format("The app {0} hasn't find it's record in the key and should stop working.", AppStartTime.ToString()), LogType.Info);
                    // Setting KeyMissing makes GetProductFeatures return an empty list below.
                    myKey.SetEzKeyStatus(EzKey.EzKeyStatus.KeyMissing);
                    Application.Current.Dispatcher.Invoke((Action)(() => { DXMessageBox.Show("Key not found. Application started in Viewer Mode.", "Invalid Key", MessageBoxButton.OK, MessageBoxImage.Error); }));
                    List<int> oldFeatures = EnabledFeatures;
                    StopContinuousCheck();
                    // Assigning through the property raises OnKeyChanged if the features changed.
                    // The explicit call after it raises the event again either way.
                    EnabledFeatures = GetProductFeatures();
                    OnKeyChanged?.Invoke(null, new LicenseChangedEventArgs(oldFeatures, EnabledFeatures));
                    oldFeatures = EnabledFeatures;
                }
            }
            // The key is written only when a waiting entry was reclaimed or padded, which avoids a
            // key write on every heartbeat.
            if (itemSet)
            {
                string keyEvalLog = "";
                keyEvalLog = "--- CurrentAppUsages: " + tracingInfo.CurrentAppUsages + " ---\n";
                keyEvalLog += "--- AppStartTime: " + AppStartTime + " ---\n";
                for (int loopWorkingApps = 0; loopWorkingApps < myKey.KeyData.TracingInfo.WorkingApps.Count; loopWorkingApps++)
                {
                    keyEvalLog += "--- Old WorkingApps[" + loopWorkingApps + "]: " + myKey.KeyData.TracingInfo.WorkingApps[loopWorkingApps] + " ---\n";
                }
                for (int loopWorkingApps = 0; loopWorkingApps < tracingInfo.WorkingApps.Count; loopWorkingApps++)
                {
                    keyEvalLog += "--- New WorkingApps[" + loopWorkingApps + "]: " + myKey.KeyData.TracingInfo.WorkingApps[loopWorkingApps] + " ---\n";
                }
                // Writes the entire tracing copy, including the new LastKnownTime.
                myKey.WriteToKey(tracingInfo);
            }

            // A false result means either that nothing needed reclaiming or that the status
            // blocked the update. The KeyMissing path also returns false unless a padding or
            // reclaim happened first.
            return itemSet;
        }
    }
}
