namespace GALVONIA.Security.Cryptography
{
	/// <summary>
	/// <p>This namespace contains the classes for secured communication. I.e. to send previously encrypted data, 
	/// the requirement performance has to be fulfilled or for user authentication.</p>
	/// <p>All the security classes are connected to the <see cref="GALVONIA.Net.Sockets"/> namespace.</p>
	/// <p>
	/// All the encrytion modules, see <see cref="ICryptoModuleFactory"/>, impose restrictions on the size of the data that 
	/// has to be en/decrypted. TripleDES for example requires a data length of 8*n bytes.
	/// No automatical padding is performed in the classes, therefore the application(s), that use the CryptoModule's have to do
	/// padding. 
	/// <br></br>ATTENTION: No automatical padding is performed!!!
	/// </p>
	/// </summary>
	internal class NamespaceDoc
	{
		/// <summary>
		/// The class has no members of its own. The no-padding rule above applies to every module
		/// the factory creates, and to every frame CryptographyHandler encrypts.
		/// </summary>
		public NamespaceDoc()
		{
		}
	}
}
