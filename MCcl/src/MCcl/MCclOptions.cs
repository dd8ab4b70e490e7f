using System;
using System.IO;
using prirenix.Common.Options;
using prirenix.Common.Utilities;

namespace MCcl
{
	/// <summary>
	/// The options MCcl keeps between runs: the Media Center version to launch, saved in the
	/// application's folder under the user's application data.
	/// </summary>
	[Serializable]
	public class MCclOptions : OptionSet, IStorageOptions
	{
		private const string OptionsFileName = "MCclOptions.dat";

		private WorkingDirectory _workDirectory = new WorkingDirectory();
		public WorkingDirectory WorkDirectory
		{
			get { return this._workDirectory; }
			set { this.SetOptionsProperty(ref this._workDirectory, value); }
		}

		private int _currentVersion;
		/// <summary>
		/// The stored version; 0 while none is stored.
		/// </summary>
		public int CurrentVersion
		{
			get { return this._currentVersion; }
			set { this.SetOptionsProperty(ref this._currentVersion, value); }
		}

		/// <summary>
		/// A version above zero is valid, since 0 means none was given.
		/// </summary>
		public bool ValidateVersion(int version)
		{
			return version > 0;
		}

		public void Save()
		{
			this.Save(new FileInfo(Path.Combine(this.WorkDirectory.Info.FullName, MCclOptions.OptionsFileName)));
		}

		/// <summary>
		/// Loads the options saved in the folder, or returns new ones when none are saved or the
		/// file cannot be read.
		/// </summary>
		public static MCclOptions SafeLoadMCclOptions(DirectoryInfo directory)
		{
			try
			{
				return (OptionSet.Load(new FileInfo(Path.Combine(directory.FullName, MCclOptions.OptionsFileName))) as MCclOptions) ?? new MCclOptions();
			}
			catch (Exception)
			{
				return new MCclOptions();
			}
		}
	}
}
