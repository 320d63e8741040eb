/*
 * Encrypts license data, tracing info and device IDs with the vendor code through EzKey, and
 * stores each as a file marked hidden, read-only and system. It also reads and decrypts those
 * files, and reads and writes the read/write memory of a HASP hardware key. Every writer funnels
 * through GetEncryptedString and WriteAndHideFile. Each file kind has its own lock object on
 * EzKey, taken by both its reader and its writer, and hardware access is serialized by
 * EzKey.HardwareKeyLock. GetKeyDataFromKey picks the license data only when the device ID from
 * ReadDeviceIdFile matches the KeyId of the license from ReadSoftwareLicenseFile.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Aladdin.HASP;
using DevExpress.Xpf.Core;
using CalvoMex.Debugging;
using CalvoMex.Data;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace CalvoMex.DRM
{
	#region Classes

	/// <summary>
	/// Carries the feature ID lists from before and after a license change.
	/// </summary>
	public class LicenseChangedEventArgs : EventArgs
	{
		public List<int> OldFeatures;

		public List<int> NewFeatures;

		public LicenseChangedEventArgs(List<int> oldFeatures, List<int> newFeatures)
		{
			OldFeatures = oldFeatures;
			NewFeatures = newFeatures;
		}
	}

	/// <summary>
	/// This is the shape that EncryptSoftwareLicense serializes to JSON and ReadSoftwareLicenseFile
	/// deserializes; the public parameterless constructor lets JsonConvert build it.
	/// </summary>
	public class SoftwareLicense
	{
		public int KeyId;

		public string Data;

		public SoftwareLicense()
		{
		}

		public SoftwareLicense(int _keyId)
			: this()
		{
			KeyId = _keyId;
		}

		public SoftwareLicense(int _deviceId, string _data)
			: this(_deviceId)
		{
			Data = _data;
		}

		/// <summary>
		/// Copies both fields through the constructor chain.
		/// </summary>
		public SoftwareLicense(SoftwareLicense _anotherSoftwareLicense)
			: this(_anotherSoftwareLicense.KeyId, _anotherSoftwareLicense.Data)
		{
		}

		/// <summary>
		/// Stores the V2C data only as its ToString text.
		/// </summary>
		public SoftwareLicense(int _deviceId, V2CData _V2CData)
			: this(_deviceId, _V2CData.ToString())
		{
		}
	}

	#endregion Classes

	public class DRM_Utils
	{
		#region Encrypt_Decrypt

		/// <summary>
		/// Wraps the key data's string form and the key ID in a SoftwareLicense, then serializes
		/// and encrypts it.
		/// </summary>
		public static string GetEncryptedSoftwareLicense(int _keyId, EzKeyData data)
		{
			return EncryptSoftwareLicense(new SoftwareLicense() { KeyId = _keyId, Data = data.ToString() });
		}

		public static string EncryptKeyData(EzKeyData _keyData)
		{
			return GetEncryptedString(_keyData.ToString());
		}

		public static string EncryptSoftwareLicense(SoftwareLicense _license)
		{
			return GetEncryptedString(JsonConvert.SerializeObject(_license));
		}

		public static string EncryptTracingInfo(TracingInformation _tmpTracingInfo)
		{
			return GetEncryptedString(JsonConvert.SerializeObject(_tmpTracingInfo));
		}

		/// <summary>
		/// All encryption in this class goes through here, keyed by the vendor code.
		/// </summary>
		public static string GetEncryptedString(string _notEncryptedString)
		{
			return EzKey.Encrypt(_notEncryptedString, EzKey.EzVendorcode);
		}

		#endregion Encrypt_Decrypt

		#region ReadWrite

		/// <summary>
		/// Returns true only after the file is written; a cancelled dialog or a failed write
		/// returns false, and a failure also shows an error box.
		/// </summary>
		public static bool ExportKeyDataToFile(EzKeyData _keyData)
		{
			var fd = DateTime.UtcNow;
			// The fields are not zero padded, so month 3, day 5, hour 7 and minute 9 give
			// "<year>35_79".
			string filename = fd.Year.ToString() + fd.Month.ToString() + fd.Day.ToString() + "_" +
			fd.Hour.ToString() + fd.Minute.ToString();
			var sfd = new SaveFileDialog()
			{
				InitialDirectory = Settings.CalvoMexC2VPath,
				FileName = "EZLID_" + _keyData.KeyId_string() + "_" + filename + ".v2c",
				Filter = "(*.v2c)|*.v2c"
			};
			try
			{
				if (sfd.ShowDialog() == true)
				{
					// The header is prepended before encryption, so this content differs from
					// EncryptKeyData's output for the same data.
					string c2VContent = GetEncryptedString(EzKey.EzKeyHeader + _keyData.ToString());
					File.WriteAllText(sfd.FileName, c2VContent);
					DXMessageBox.Show("Saving license succesful.", "License Burner", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
					return true;
				}
			}
			catch
			{
				DXMessageBox.Show("An error occured while trying to save license.", "License Burner", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
			}
			return false;
		}

		#region Write

		public static bool WriteSoftwareLicense(int _keyId, EzKeyData data)
		{
			return WriteSoftwareLicense(GetEncryptedSoftwareLicense(_keyId, data));
		}

		public static bool WriteSoftwareLicense(SoftwareLicense _license)
		{
			return WriteSoftwareLicense(EncryptSoftwareLicense(_license));
		}

		/// <summary>
		/// The lock keeps this write from interleaving with ReadSoftwareLicenseFile.
		/// </summary>
		public static bool WriteSoftwareLicense(string _encryptedLicense)
		{
			lock (EzKey.SoftwareLicenseFileLock)
			{
				return WriteAndHideFile(EzKey.License_Directory(), Settings.SoftwareLicenseFilename, _encryptedLicense, "Unable to save encrypted Software License");
			}
		}

		/// <summary>
		/// Writes the content, then marks the file read-only, hidden and system; any failure is
		/// logged with the given message, or a generic one naming the file, and the method returns
		/// false.
		/// </summary>
		public static bool WriteAndHideFile(string _path, string _filename, string _content, string _errorMessage = "")
		{
			string file = Path.Combine(_path, _filename);

			try
			{
				try
				{
					// The attributes set on the previous write must be cleared first, because
					// File.WriteAllText cannot overwrite a read-only or hidden file.
					if (File.Exists(file))
					{
						File.SetAttributes(file, FileAttributes.Normal);
					}

					File.WriteAllText(file, _content);
				}
				catch (IOException)
				{
					// Any other IOException, such as a transient sharing conflict, gets one retry;
					// a second failure goes to the outer catch.
					File.WriteAllText(file, _content);
				}
				catch (Exception ex)
				{
					// Only the message is carried into the new exception, so the log shows this
					// wrapper rather than the original exception type.
					throw new Exception(ex.Message);
				}

				FileAttributes attributes = FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.System;
				File.SetAttributes(file, attributes);
				return true;
			}
			catch (Exception ex)
			{
				string error;
				if (_errorMessage != "")
				{
					error = _errorMessage + ": " + ex;
				}
				else
				{
					error = string.Format("Couldn't write to {0} file: ", _filename) + ex;
				}

				Logger.Log(error, LogType.Error);
				return false;
			}
		}

		public static bool WriteTracingFile(TracingInformation _tracingInfo)
		{
			return WriteTracingFile(EncryptTracingInfo(_tracingInfo));
		}

		public static bool WriteTracingFile(string _content)
		{
			lock (EzKey.TracingInfoFileLock)
			{
				return WriteAndHideFile(Settings.CalvoMexC2VPath, Settings.TracingInfoFilename, _content, "Unable to save encrypted Tracing Info");
			}
		}

		/// <summary>
		/// The Hasp is passed by ref because an already-logged-out session is replaced with a fresh
		/// login, and the caller then holds the new session. The method returns null on any non-OK
		/// status.
		/// </summary>
		public static string ReadHaspMemory(ref Hasp _hasp)
		{
			int fileSize = 0;
			HaspStatus status;
			byte[] buf;
			lock (EzKey.HardwareKeyLock)
			{
				var file = _hasp.GetFile(HaspFileId.ReadWrite);
				status = file.FileSize(ref fileSize);

				if (status == HaspStatus.AlreadyLoggedOut)
				{
					_hasp.Logout();
					_hasp = new Hasp();
					status = _hasp.Login(EzKey.EzVendorcode);
					if (status == HaspStatus.StatusOk)
					{
						file = _hasp.GetFile(HaspFileId.ReadWrite);
						status = file.FileSize(ref fileSize);
					}
				}

				if (status != HaspStatus.StatusOk)
				{
					return null;
				}

				// The buffer is sized to the whole read/write file as the key reports it.
				buf = new byte[fileSize];
				status = file.Read(buf, 0, fileSize);
			}
			if (status == HaspStatus.StatusOk)
			{
				// Trim strips NUL bytes at both ends, which removes the zero padding that
				// WriteHaspMemory adds.
				return System.Text.Encoding.ASCII.GetString(buf).Trim('\0');
			}
			return null;
		}

		/// <summary>
		/// Always logs out the given session and logs in anew. The new Hasp lives only in this
		/// method, so the caller's variable still refers to the logged-out object.
		/// </summary>
		public static HaspStatus WriteHaspMemory(Hasp _hasp, string _buf)
		{
			lock (EzKey.HardwareKeyLock)
			{
				if (_hasp != null)
				{
					_hasp.Logout();
				}

				_hasp = new Hasp();
				HaspStatus status = _hasp.Login(EzKey.EzVendorcode);
				if (status != HaspStatus.StatusOk)
				{
					return status;
				}

				var file = _hasp.GetFile(HaspFileId.ReadWrite);
				int fileSize = 0;
				file.FileSize(ref fileSize);

				byte[] buffer = System.Text.Encoding.ASCII.GetBytes(_buf);
				// Pads with zeros or truncates to the key's file size; for example, a 5-character
				// string written to a 16-byte file becomes 5 bytes followed by 11 zeros.
				Array.Resize(ref buffer, fileSize);

				return file.Write(buffer, 0, fileSize);
			}
		}

		#endregion Write

		#region Read

		public static int CreateDeviceIdFile()
		{
			Random rnd = new Random();
			// Random.Next yields a non-negative value below int.MaxValue.
			int newId = rnd.Next();
			if (WriteDeviceIdFile(newId, "Unable to create Device Id file"))
			{
				return newId;
			}
			else
			{
				Logger.Log("Unable to create a Device ID file", LogType.Error);
				ShowErrorAndExit("Unable to create temporary file", "File write error");
				return 0;
			}
		}

		// The message runs on the UI thread; kept apart so that reading the key does not load the windows.
		private static void ShowErrorAndExit(string _message, string _caption)
		{
			// Invoke blocks until the box is closed and the process exits, so callers do not go on
			// with bad data.
			System.Windows.Application.Current.Dispatcher.Invoke(() =>
			{
				DXMessageBox.Show(_message, _caption, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
				System.Environment.Exit(0);
			});
		}

		/// <summary>
		/// The device ID is stored as its encrypted decimal text.
		/// </summary>
		public static bool WriteDeviceIdFile(int _deviceId, string _errorMessage)
		{
			lock (EzKey.DeviceIdFileLock)
			{
				string file = Path.Combine(EzKey.ID_Directory(), Settings.DeviceIdFilename);
				string idString = EzKey.Encrypt(_deviceId.ToString(), EzKey.EzVendorcode);

				return WriteAndHideFile(EzKey.ID_Directory(), Settings.DeviceIdFilename, idString, _errorMessage);
			}
		}

		/// <summary>
		/// Reports LoggedIn with the stored ID on success. A missing file reports EmptyKey and
		/// creates a new ID. Any other failure logs, shows an error and exits.
		/// </summary>
		public static void ReadDeviceIdFile(out EzKey.LoginStatusType _loginStatus, out int deviceId)
		{
			string file = Path.Combine(EzKey.ID_Directory(), Settings.DeviceIdFilename);
			string content;
			int dummy = 0;
			lock (EzKey.DeviceIdFileLock)
			{
				try
				{
					try
					{
						content = File.ReadAllText(file);
					}
					catch (FileNotFoundException ex)
					{
						// Rethrowing here keeps FileNotFoundException, itself an IOException, out
						// of the retry branch and lets it reach the outer EmptyKey handler.
						throw new FileNotFoundException(ex.Message, file);
					}
					catch (IOException)
					{
						// Other IOExceptions, including a missing directory, get one retry; a
						// second failure goes to the generic handler.
						content = File.ReadAllText(file);
					}
					catch (Exception ex)
					{
						throw new Exception(ex.Message);
					}
					var strings = EzKey.DecryptAndSplit(content, EzKey.EzVendorcode, Settings.StringSeparator);
					// If parsing fails, deviceId is left at 0.
					int.TryParse(strings[0], out deviceId);
					if (strings != null && strings.Length > 1)
					{
						int.TryParse(strings[1], out dummy);
					}
					_loginStatus = EzKey.LoginStatusType.LoggedIn;
				}
				catch (FileNotFoundException)
				{
					_loginStatus = EzKey.LoginStatusType.EmptyKey;
					// CreateDeviceIdFile takes DeviceIdFileLock again through WriteDeviceIdFile;
					// C# locks are reentrant, so this does not deadlock.
					deviceId = CreateDeviceIdFile();
				}
				catch (Exception)
				{
					Logger.Log("Unable to read a Device ID file", LogType.Error);
					ShowErrorAndExit("Unable to read a temporary file", "File read error");
					_loginStatus = EzKey.LoginStatusType.BadData;
					deviceId = 0;
				}
			}
		}

		/// <summary>
		/// Returns the license data only when its KeyId equals the device ID, and logs the reason
		/// before each null return.
		/// </summary>
		public static string GetKeyDataFromKey(int _deviceId, SoftwareLicense _softwareLicense)
		{
			if (_softwareLicense == null)
			{
				Logger.Log("SoftwareLicense file is empty", LogType.Error);
				return null;
			}
			else
			{
				if (_softwareLicense.KeyId == _deviceId)
				{
					return _softwareLicense.Data;
				}
				else
				{
					Logger.Log("DeviceID file doesn't fit SoftwareLicense file", LogType.Error);
					return null;
				}
			}
		}

		/// <summary>
		/// Returns null when the file is missing, cannot be read or decrypted, or does not
		/// deserialize.
		/// </summary>
		public static SoftwareLicense ReadSoftwareLicenseFile()
		{
			string decrypted;
			string file = Path.Combine(EzKey.License_Directory(), Settings.SoftwareLicenseFilename);
			lock (EzKey.SoftwareLicenseFileLock)
			{
				if (File.Exists(file))
				{
					try
					{
						decrypted = EzKey.Decrypt(File.ReadAllText(file), EzKey.EzVendorcode);
					}
					catch (Exception)
					{
						return null;
					}
					try
					{
						return JsonConvert.DeserializeObject<SoftwareLicense>(decrypted);
					}
					catch (Exception)
					{
						return null;
					}
				}
				else
				{
					return null;
				}
			}
		}

		/// <summary>
		/// A missing file is replaced by a fresh TracingInformation, which is written and returned,
		/// or null if the write fails. Decryption and deserialization run outside the lock.
		/// </summary>
		public static TracingInformation ReadTracingFile()
		{
			string content = null;
			string file = Path.Combine(Settings.CalvoMexC2VPath, Settings.TracingInfoFilename);
			try
			{
				lock (EzKey.TracingInfoFileLock)
				{
					if (File.Exists(file))
					{
						content = File.ReadAllText(file);
					}
					else
					{
						var tmpTracingInfo = new TracingInformation();
						// WriteTracingFile takes TracingInfoFileLock again, which is allowed
						// because the lock is reentrant.
						if (WriteTracingFile(tmpTracingInfo))
						{
							return tmpTracingInfo;
						}
						else
						{
							return null;
						}
					}
				}
			}
			catch (Exception)
			{
				Logger.Log("Unable to read a TracingInfo file", LogType.Error);
				return null;
			}

			//Trying to decrypt the content of the file
			try
			{
				content = EzKey.Decrypt(content, EzKey.EzVendorcode);
			}
			catch (Exception)
			{
				return null;
			}
			//Trying to deserialize the tracing file
			try
			{
				return JsonConvert.DeserializeObject<TracingInformation>(content);
			}
			catch (Exception)
			{
				return null;
			}
		}

		#endregion Read

		#endregion ReadWrite

		#region Helpers

		/// <summary>
		/// For example, Hardware with ID 42 gives "HW-42"; any type other than Hardware or Software
		/// gives "?".
		/// </summary>
		public static string Convert_Id_to_string(EzKey.EzKeyType _keyType, int _keyId)
		{
			if (_keyType == EzKey.EzKeyType.Hardware)
			{
				return "HW-" + _keyId.ToString();
			}
			else if (_keyType == EzKey.EzKeyType.Software)
			{
				return "SW-" + _keyId.ToString();
			}
			return "?";
		}

		#endregion Helpers
	}
}
