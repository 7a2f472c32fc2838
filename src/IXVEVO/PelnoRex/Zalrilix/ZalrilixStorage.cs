/*
 * Persists one shared ZalrilixStorage instance, holding the user id, cookies and access tokens, to
 * a file under the local application data folder. The credentials are kept in a separate file:
 * they are decrypted after loading and encrypted before saving. Instance must be set, normally by
 * Load, before Save runs, because Save reads it without a null check.
 */
using System;
using System.Net;
using System.Xml.Serialization;
using System.IO.Compression;
using System.Security.Cryptography;



namespace IXVEVO.PelnoRex.Zalrilix
{
	// hold zalrilix-specific details we need
	[Serializable]
	public class ZalrilixStorage
	{
        #region public static methods
		public static void Load()
		{
			String folderName = Environment.GetFolderPath( Environment.SpecialFolder.LocalApplicationData) + relativeFolder + "\\Zalrilix";

			ZalrilixStorage.Instance = CacheManager.DeserializeObject( folderName + "\\ZalrilixStorage_v1") as ZalrilixStorage;
			// A null result, including an object of another type that the as cast turns into null,
			// is replaced with a fresh default instance.
			if( ZalrilixStorage.Instance == null)
				ZalrilixStorage.Instance = new ZalrilixStorage();

			ZalrilixStorage.Instance.Credentials = CacheManager.DeserializeObject(folderName + "\\ZalrilixCredentials_v1") as CredentialsManager;
				
			if (ZalrilixStorage.Instance.Credentials != null)
			{
				ZalrilixStorage.Instance.Credentials.Decrypt();
			}
			else
			{
				// Even without a stored credentials file, Credentials ends up non-null after Load.
				ZalrilixStorage.Instance.Credentials = new CredentialsManager();
			}
		}

        public static void Save()
		{
			String folderName = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + relativeFolder + "\\Zalrilix";

			CacheManager.SerializeObject(Instance, folderName + "\\ZalrilixStorage_v1");
			if (ZalrilixStorage.Instance.Credentials != null)
			{
				//storing user name and password in the credentials class so its encrypted before serialization
				ZalrilixStorage.Instance.Credentials.Encrypt();
				CacheManager.SerializeObject(ZalrilixStorage.Instance.Credentials, folderName + "\\ZalrilixCredentials_v1");
			}
		}
        #endregion

        #region public members
        public string UserID = "_";
		public CookieContainer Cookies = null;

		public static ZalrilixStorage Instance = null;

		public string AccessToken;
		public string AccessTokenSecret;
		public DateTime LastTokenValidation = DateTime.MinValue;

		/// <summary>
		/// NonSerialized keeps the credentials out of the main file; Save encrypts them and writes
		/// them to their own file.
		/// </summary>
		[System.NonSerializedAttribute()]
		public CredentialsManager Credentials = null;
        #endregion

        #region private static members
		private static String relativeFolder = "\\MellaDor\\PelnoRex\\";

        #endregion
    }

}
