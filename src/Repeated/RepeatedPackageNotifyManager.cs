/*
 * Keeps a process-wide count of how often each address and sequence number pair has been seen, and
 * decides whether a notification for it may go out. A first sighting, and sightings below the
 * threshold, return true. Once the count reaches the threshold, later sightings return false and
 * are logged. The counts are loaded from Logs\RepeatedPackages.log when the singleton is created,
 * and a background IntervalActionThread rewrites that file through SavePackages. Before a new pair
 * is added to a full store, the oldest entries by timestamp are evicted. The threshold, store size
 * and eviction batch come from appSettings, each raised to a floor.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using log4net;

namespace GALBERIX.Monitoring.Utility.Repeated
{
    public class RepeatedPackageNotifyManager : IDisposable
    {
        /// <summary>
        /// These three defaults also act as floors for the configured values, through AuthConfig.
        /// </summary>
        private const int MINREAPTERCOUNTER = 1;
        private const int MINDELETECOUNTER = 1000;
        private const int MINREAPTERPACKAGELENGTH = 30000;

        private readonly ILog m_logger = LogManager.GetLogger("Protocol");

        private static RepeatedPackageNotifyManager m_Instance;
        /// <summary>
        /// m_Sync serves both the singleton creation and every IsCanNotify check.
        /// </summary>
        private static object m_Sync=new object();

        private int m_RepeatedCounter = MINREAPTERCOUNTER;
        private int m_DeleteCounter = MINDELETECOUNTER;
        private int m_RepeatedPackagesLength = MINREAPTERPACKAGELENGTH;

        /// <summary>
        /// Keyed by "address,sequenceNumber", as built by GenerateKey.
        /// </summary>
        private ThreadSafeDictionary<string, RepeatedPackage> m_Packages;

        private IntervalActionThread m_Thread;

        /// <summary>
        /// The dictionary must exist before the file is loaded into it. The limits are read before
        /// the saving thread starts.
        /// </summary>
        private RepeatedPackageNotifyManager()
        {
            m_Packages = new ThreadSafeDictionary<string, RepeatedPackage>();
            ReadConfig();
            InitSavePackagesThread();
        }

        /// <summary>
        /// Double-checked locking: the lock is taken only while no instance exists yet.
        /// </summary>
        public static RepeatedPackageNotifyManager Instance
        {
            get
            {
                if (m_Instance == null)
                {
                    lock (m_Sync)
                    {
                        if (m_Instance == null)
                        {
                            m_Instance = new RepeatedPackageNotifyManager();
                        }
                    }
                }
                return m_Instance;
            }
        }

        private string SavePath
        {
            get
            {
                return AppDomain.CurrentDomain.BaseDirectory + "Logs\\RepeatedPackages.log"; 
            }
        }

        /// <summary>
        /// Uses the configured threshold m_RepeatedCounter.
        /// </summary>
        public bool IsCanNotify(string address, string sequenceNumber )
        {
            return IsCanNotify(address, sequenceNumber, m_RepeatedCounter);
        }

        /// <summary>
        /// With a threshold of 3, calls 1 to 3 for a key return true as its count goes 1, 2, 3, and
        /// the fourth call returns false. With the default of 1, only the first call returns true.
        /// </summary>
        public bool IsCanNotify(string address, string sequenceNumber, int repeatCounter)
        {
            RepeatedPackage repeated = new RepeatedPackage();
            string key = GenerateKey(address, sequenceNumber);
           
            // One check at a time, so two calls for the same new key do not both add it.
            lock (m_Sync)
            {
                bool isContainer = IsContainer(key, out repeated);
                return  ProcessStrategy(isContainer, repeated, key, repeatCounter);
            }
        }

        /// <summary>
        /// The store is cleared without a final SavePackages, and m_Instance still points at this
        /// object afterwards.
        /// </summary>
        public void Dispose()
        {
            m_Thread.Dispose();
            m_Packages.Clear();
        }

        /// <summary>
        /// When the key is absent, repeated is a fresh package and the result is false.
        /// </summary>
        private bool IsContainer(string key, out RepeatedPackage repeated)
        {
            bool flag = false;
            repeated = new RepeatedPackage();
            if (m_Packages.IsContain(key))
            {
                flag = true;
                repeated = m_Packages.Get(key);
            }
            return flag;
        }

        private bool ProcessStrategy(bool isContainer, RepeatedPackage repeated,string key, int repeatCounter)
        {
            bool flag=false;
            // The counter and timestamp are refreshed even when a sighting is suppressed. Active
            // keys therefore stay newest and survive eviction.
            if (isContainer && repeated.RepatedCounter < repeatCounter)
            {
                UpdateRepeatedPackage(key, repeated);
                flag = true;
            }
            else if (isContainer && repeated.RepatedCounter >= repeatCounter)
            {
                UpdateRepeatedPackage(key, repeated);

                this.m_logger.Info("Repeated Package Key : "+ key + " Timestamp : "
                        + repeated.Timestamp + " Counter : " + repeated.RepatedCounter);
                flag = false;
            }
            else if (!isContainer)
            {
                // Eviction happens only here, just before a new key is added.
                RemoveTooManyRepeatedPackages();
                AddRepeatedPackage(key,repeated);
                flag = true;
            }
            return flag;
        }

        /// <summary>
        /// Address "A" and sequence "7" give the key "A,7".
        /// </summary>
        private string GenerateKey(string address, string sequenceNumber)
        {
            return string.Format("{0},{1}", address, sequenceNumber);
        }

        private void UpdateRepeatedPackage(string key,RepeatedPackage repeated)
        {
            // The pre-increment already adds one, and the assignment stores that same value, so
            // the net change is +1.
            repeated.RepatedCounter = ++repeated.RepatedCounter;
            repeated.Timestamp = DateTime.Now;
            m_Packages.Update(key, repeated);
        }

        /// <summary>
        /// With the floors of 30000 and 1000, reaching 30000 entries removes the 1000 oldest,
        /// leaving 29000 before the new key is added.
        /// </summary>
        private void RemoveTooManyRepeatedPackages()
        {
            int packagesCounter = m_Packages.Count();
            if (packagesCounter >= m_RepeatedPackagesLength)
            {
                Dictionary<string,RepeatedPackage> dic = m_Packages.GetDictionary();
                // The entries are sorted by last-seen time on the snapshot from GetDictionary.
                // Ties keep their snapshot order.
                List<string> keys =dic.OrderBy(s=>s.Value.Timestamp).Take(m_DeleteCounter).Select(t=>t.Key).ToList ();
                m_Packages.Remove(keys);
            }
        }

        private void AddRepeatedPackage(string key,RepeatedPackage repeated)
        {
            repeated.RepatedCounter = 1;
            repeated.Timestamp = DateTime.Now;
            m_Packages.Add(key, repeated);
        }

        /// <summary>
        /// A missing or non-numeric setting keeps the default. A value below the floor is raised to
        /// it, so RepeatedCounter=0 becomes 1.
        /// </summary>
        private void ReadConfig()
        {
            int value = 0;
            if (int.TryParse(ConfigurationSettings.AppSettings["RepeatedCounter"], out value))
            {
                m_RepeatedCounter = this.AuthConfig(value,MINREAPTERCOUNTER);
            }

            if (int.TryParse(ConfigurationSettings.AppSettings["DeleteCounter"], out value))
            {
                m_DeleteCounter = this.AuthConfig(value,MINDELETECOUNTER);
            }

            if (int.TryParse(ConfigurationSettings.AppSettings["RepeatedPackagesLength"], out value))
            {
                m_RepeatedPackagesLength = this.AuthConfig(value,MINREAPTERPACKAGELENGTH);
            }
        }

        private void InitSavePackagesThread()
        {
            // The file is loaded before the thread starts, so no save can overwrite it with an
            // empty store first.
            ReadContentOfFileToMemory(SavePath);
            m_Thread = new IntervalActionThread(300, "IntervalSavePackagesThreadThread", new Action(SavePackages));
            m_Thread.Start();
        }

        private void ReadContentOfFileToMemory(string path)
        {
            string json = RepeatedUtil.ReadFile(path);
            if (!string.IsNullOrEmpty(json))
            {
                // The file must hold a JSON object of key to RepeatedPackage, matching what
                // SavePackages writes; a damaged file is passed over and the counts start empty.
                try
                {
                    Dictionary<string, RepeatedPackage> dic = UtilityHelper.FromJson(typeof(Dictionary<string, RepeatedPackage>), json) as Dictionary<string, RepeatedPackage>;
                    foreach (KeyValuePair<string, RepeatedPackage> keyValuePair in dic)
                    {
                        m_Packages.Add(keyValuePair.Key, keyValuePair.Value);
                    }
                }
                catch (Exception ex)
                {
                    this.m_logger.Error("Repeated packages file " + path + " can not be read.", ex);
                }
            }
        }

        /// <summary>
        /// Clamps only from below; there is no upper limit.
        /// </summary>
        private int AuthConfig(int value,int minValue)
        {
            if (value < minValue)
            {
                return minValue;
            }
            return value;
        }

        /// <summary>
        /// Public and called by the interval thread. It writes a full JSON snapshot of the
        /// dictionary, in the shape ReadContentOfFileToMemory reads back.
        /// </summary>
        public void SavePackages()
        {
            // The old file is deleted before writing, so if the write fails no file is left until
            // the next save.
            RepeatedUtil.DeleteFile(SavePath);
            string json = UtilityHelper.ToJson(m_Packages.GetDictionary());
            RepeatedUtil.SaveFile(SavePath, json);
        }
    }
}
