/*
 * Contract for loading and saving data files by name, with optional cipher keys.
 */
namespace Core.Utilities
{
	public interface ILocalStorage
	{
		/// <summary>
		/// The new() constraint on T is what lets an implementation build a default instance when
		/// generateDefault is true.
		/// </summary>
		T LoadUserData<T>(string filename = "", bool generateDefault = true, string cipherKey = "") where T : new();

		T LoadData<T>(string filename = "", string cipherKey = "");

		string LoadData(string filename, string cipheryKey = "");

		bool SaveUserData(object dataObject, string filename = "");

		/// <summary>
		/// This overload adds flags for optimized file saving and optimized cryptography.
		/// </summary>
		bool SaveUserData(object dataObject, string filename, string cipheryKey, bool optimizeFileSave, bool optimizedCryptography);
	}
}
