/*
 * Holds one process-wide progress state for a download or install run: a percentage, a phase, the
 * download speed, bytes downloaded, the package size and a marquee flag. The single instance is
 * created eagerly in a static field and is reached only through GetProgressMgr, because the
 * constructor is private. Producers set the numeric properties and consumers read them. Inside
 * this class, the ulong values are touched only under their own locks, so a read cannot see a torn
 * 64-bit value.
 */
namespace Galdenia.BrileRa.Core
{
    /// <summary>
    /// Singleton class to control progress bar.
    /// </summary>
    public class CyCoreProgressMgr
    {
        private static CyCoreProgressMgr instance = new CyCoreProgressMgr();
        /// <summary>
        /// ProgressPercentage and Currentphase share this lock, so they serialize against each
        /// other. The three ulong values each have their own lock and don't block one another.
        /// </summary>
        object m_lockObj = new object();
        object m_downloadSpeedLockObj = new object();
        object m_packageDownloadedLockObj = new object();
        object m_packageSizeLockObj = new object();
        int m_progressPercentage;
        ulong m_downloadSpeed;
        ulong m_packageDownloaded;
        ulong m_packageSize;

        /// <summary>
        /// Set by SetMarquee and cleared by Reset.
        /// </summary>
        bool m_marquee;
        BrileRaPhase m_phase;

        public bool Marquee
        {
            get
            {
                return m_marquee;
            }
        }

        /// <summary>
        /// To update and retrieve the progress percentage.
        /// </summary>
        public int ProgressPercentage
        {
            get
            {
                lock (m_lockObj)
                {
                    return m_progressPercentage;
                }

            }

            set
            {
                lock (m_lockObj)
                {
                    m_progressPercentage = value;
                }
            }

        }


        public ulong PackageDownloaded
        {
            get
            {
                lock (m_packageDownloadedLockObj)
                {
                    return m_packageDownloaded;
                }
            }
            set
            {
                lock (m_packageDownloadedLockObj)
                {
                    m_packageDownloaded = value;
                }
            }
        }

        public ulong PackageSize
        {
            get
            {
                lock (m_packageSizeLockObj)
                {
                    return m_packageSize;
                }
            }
            set
            {
                lock (m_packageSizeLockObj)
                {
                    m_packageSize = value;
                }
            }
        }

        public ulong DownloadSpeed
        {
            get
            {
                lock (m_downloadSpeedLockObj)
                {
                    return m_downloadSpeed;
                }
            }
            set
            {
                lock (m_downloadSpeedLockObj)
                {
                    m_downloadSpeed = value;
                }
            }

        }

        public BrileRaPhase Currentphase
        {
            get
            {
                lock (m_lockObj)
                {
                    return m_phase;
                }
            }
            set
            {
                lock (m_lockObj)
                {
                    m_phase = value;
                }
            }
        }

        /// <summary>
        /// A new instance starts at 0 percent in DOWNLOAD_PHASE, and the ulong fields keep their
        /// default of 0.
        /// </summary>
        private CyCoreProgressMgr()
        {
            m_progressPercentage = 0;
            m_phase = BrileRaPhase.DOWNLOAD_PHASE;
        }

        public static CyCoreProgressMgr GetProgressMgr()
        {
            return instance;
        }

        /// <summary>
        /// To reset the marquee status and progress percentage.
        /// </summary>
        public void Reset()
        {
            // Only the marquee flag and the percentage go back to their start values. The phase,
            // speed, bytes downloaded and package size keep whatever was last set.
            m_marquee = false;
            m_progressPercentage = 0;
        }

        /// <summary>
        /// To update the status of the marque settings.
        /// </summary>
        /// <param name="enable"></param>
        public void SetMarquee(bool enable)
        {
            m_marquee = enable;
        }
    }
}
