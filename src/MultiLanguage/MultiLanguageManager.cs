/*
 * Singleton that looks up localized strings in a resource set embedded in this assembly under a
 * fixed manifest name. The ResourceManager is created on the first lookup. The one-key indexer
 * takes the calling thread's UI culture and delegates to the two-key indexer. When the resource
 * set itself cannot be found, the two-key indexer returns the key itself.
 */
using System.Text;
using System.Globalization;
using System.Resources;
using System.Reflection;
using System.Threading;

namespace GALBERIX.Monitoring.Utility.MultiLanguage
{
    public class MultiLanguageManager
    {
        #region Singleton
        /// <summary>
        /// Created by the static initializer, so the private constructor runs once per AppDomain.
        /// </summary>
        private static readonly MultiLanguageManager m_Current = new MultiLanguageManager();
        public static MultiLanguageManager Current
        {
			get { return m_Current; }
        }
        #endregion
        //资源清单文件名
        private const string RESOURCENAME = "GALBERIX.Monitoring.Utility.MultiLanguage.GtWebResource";
		//程序集
        private Assembly m_Assembly;

		//检索一个自定义的RESX资源;
        private ResourceManager m_ResourceManager;

        private MultiLanguageManager()
        {
            //当前类型所在的程序集名
            m_Assembly = typeof(MultiLanguageManager).Assembly;
        }

		//检索当前资源处理器;
        private ResourceManager ResourceManager
        {
            get
            {
                // Created on first use rather than in the constructor, so merely touching Current
                // loads no resources.
                if (m_ResourceManager == null)
                {
                    //说明：第一个参数为“RES”文件的名字，第二个是程序集。
                    m_ResourceManager = new ResourceManager(RESOURCENAME, m_Assembly);
                }
                return m_ResourceManager;
            }
        }

		/// <summary>
		/// 获得指定关键字的本地化信息，基于当前线程本身的区域信息
		/// </summary>
		/// <param name="key">资源关键字</param>
        public string this[string key]
        {
            get
            {
                CultureInfo culture = Thread.CurrentThread.CurrentUICulture;
                return this[key, culture];
            }
        }

		/// <summary>
		/// 获得指定关键字在指定区域、语言中的本地化值
		/// </summary>
		/// <param name="key">资源关键字</param>
		/// <param name="culture">指定的区域、语言</param>
        public string this[string key, CultureInfo culture]
        {
            get
            {
                try
                {
                    // GetString returns null for a key that is absent from a resource set that
                    // exists; only a missing resource set reaches the catch and gives the key
                    // back.
                    return ResourceManager.GetString(key, culture);
                }
                catch (MissingManifestResourceException)
                {
                    return key; //找不到资源时直接返回关键字
                }
            }
        }
    }
}
