using System;

namespace SolmeNex.DataExchange.REST
{
	/// <summary>
	/// Configuration settings for REST repository
	/// </summary>
	public class RestRepositorySettings
	{
		/// <summary>
		/// Default REST API Folder
		/// </summary>
		private static readonly string defaultFolder = "ext/rest/api";

		/// <summary>
		/// Protected Singleton
		/// </summary>
		protected RestRepositorySettings()
		{
		}

		/// <summary>
		/// Gets or sets a value indicating whether [enable client side caching].
		/// </summary>
		/// <value>
		/// <c>true</c> if [enable client side caching]; otherwise, <c>false</c>.
		/// </value>
		public bool EnableClientSideCaching { get; set; }

		/// <summary>
		/// Gets the location.
		/// </summary>
		/// <value>
		/// The location.
		/// </value>
		public string Location { get; set; }


		/// <summary>
		/// Gets the base folder.
		/// </summary>
		/// <value>
		/// The base folder.
		/// </value>
		public string Folder { get; set; }


		/// <summary>
		/// Return BaseUrl
		/// </summary>
		public string BaseURL
		{
			get
			{
				// Location "srv" with Folder "ext/rest/api" gives "srv/ext/rest/api/", always with
				// a trailing slash.
				return string.Format("{0}/{1}/", Location, Folder);
			}
		}

		/// <summary>
		/// Whether the timeout has been set explicitly
		/// </summary>
		private bool _timeoutSet;
		/// <summary>
		/// The timeout
		/// </summary>
		private TimeSpan _timeout;
		/// <summary>
		/// Gets or sets the timeout.
		/// </summary>
		public TimeSpan Timeout
		{
			get
			{
				// Until the setter runs, every read goes back to the registry, so a registry
				// change is picked up on the next read; once set, the registry is never consulted
				// again.
				if (!this._timeoutSet)
				{
					int defaultTimeoutInSeconds;
					object timeoutSetting = GetRegistrySettingValue("DefaultRequestTimeOut", DefaultTimeoutInSeconds);
					// Only a DWORD value, read as a boxed int, is used; a string value such as
					// "300" falls back to 600 seconds.
					if (timeoutSetting.GetType() == typeof(int))
					{
						defaultTimeoutInSeconds = (int)timeoutSetting;
					}
					else
					{
						defaultTimeoutInSeconds = DefaultTimeoutInSeconds;
					}
					// 600 seconds gives the default of ten minutes.
					this._timeout = TimeSpan.FromSeconds(defaultTimeoutInSeconds);
				}
				return this._timeout;
			}
			set
			{
				this._timeoutSet = true;
				this._timeout = value;
			}
		}
		
		/// <summary>
		/// The default timeout in seconds
		/// </summary>
		private const int DefaultTimeoutInSeconds = 600;

		/// <summary>
		/// The current
		/// </summary>
		protected static RestRepositorySettings _current = null;



		/// <summary>
		/// Return current settings
		/// </summary>
		/// <returns></returns>
		public static RestRepositorySettings Current()
		{
			// Built once on first call; later changes to configuration or session are not seen.
			if (_current == null)
			{
				RestRepositorySettings settings = new RestRepositorySettings();

				settings.Folder = defaultFolder;
				// The session address is the fallback; the RestAPILocation setting below overrides
				// it when present.
				settings.Location = SolmeNex.Core.ZenraRel.GetSesssion("").URLBase();

				if (System.Configuration.ConfigurationManager.AppSettings["RestAPILocation"] != null)
				{
					settings.Location = System.Configuration.ConfigurationManager.AppSettings["RestAPILocation"];
				}

				if (System.Configuration.ConfigurationManager.AppSettings["RestAPIFolder"] != null)
				{
					settings.Folder = System.Configuration.ConfigurationManager.AppSettings["RestAPIFolder"];
				}


				if (System.Configuration.ConfigurationManager.AppSettings["RestClientSideCaching"] != null)
				{
					// bool.Parse accepts only "true" or "false", ignoring case, and throws on
					// anything else, including an empty value.
					settings.EnableClientSideCaching = bool.Parse(System.Configuration.ConfigurationManager.AppSettings["RestClientSideCaching"]);
				}

				_current = settings;
			}
			return _current;
		}
		/// <summary>
		/// The location for this application's key in the registry.
		/// </summary>
		private static string baseRegistryPath = "Software\\Eagle Star\\Wpf";
		/// <summary>
		/// Gets the registry setting value.
		/// </summary>
		/// <param name="itemKey">The item key.</param>
		/// <param name="defaultValue">The default value.</param>
		/// <returns></returns>
		private static object GetRegistrySettingValue(string itemKey, object defaultValue)
		{
			// Without read permission, the caller gets the default and no exception.
			if (!RestRepositorySettings.CheckRegistryPermission(System.Security.Permissions.RegistryPermissionAccess.Read, RestRepositorySettings.baseRegistryPath))
			{
				return defaultValue;
			}
			Microsoft.Win32.RegistryKey subKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(RestRepositorySettings.baseRegistryPath, true);
			// A missing key or value also yields the default.
			if (subKey == null)
			{
				return defaultValue;
			}
			object value = subKey.GetValue(itemKey);
			if (value != null)
			{
				return value;
			}
			return defaultValue;
		}

		/// <summary>
		/// Checks the registry permission.
		/// </summary>
		/// <param name="access">The access.</param>
		/// <param name="path">The path.</param>
		/// <returns></returns>
		public static bool CheckRegistryPermission(System.Security.Permissions.RegistryPermissionAccess access, string path)
		{
			bool security = true;
			try
			{
				System.Security.Permissions.RegistryPermission permission = new System.Security.Permissions.RegistryPermission(access, path);
				permission.Demand();
			}
			catch (System.Security.SecurityException)
			{
				security = false;
			}
			return security;
		}
	}
}
