/*
 * Static helpers that build the library's cryptography objects: a crypto module factory chosen by
 * platform at run time, channels wrapping a comm channel, and settings objects.
 * CreateCryptoCommChannel relies on CreateCryptoModuleFactory, which looks up its class by name,
 * first in the executing assembly and then in a separately loaded assembly, and creates it by
 * reflection. Each call writes a debug line to one shared NLog logger.
 */
using System;
using System.Reflection;

namespace GALVONIA.Security.Cryptography
{
    internal class CryptographyFactory
    {
        private static NLog.Logger _logger = NLog.LogManager.GetLogger("GALVONIA.Security.Cryptography.CryptographyFactory");

        public static Net.Sockets.IClientCommChannel CreateCryptoCommChannel(bool channelMaster, Net.Sockets.ICommChannel commChannel, ICryptoSettings[] settings)
        {
            _logger.Debug("CryptographyFactory.CreateCryptoCommChannel");
            // Builds a new module factory on every call; none is cached.
            return new CryptographyHandler(channelMaster,commChannel,settings, CreateCryptoModuleFactory());
        }

        public static ICryptoModuleFactory CreateCryptoModuleFactory()
        {
            ICryptoModuleFactory factory = null;

            // Only Windows CE takes the CE factory class; every other platform value, including
            // non-Windows ones, takes the Win32 branch.
            if (System.Environment.OSVersion.Platform == PlatformID.WinCE)
            {
                _logger.Debug("CryptographyFactory.CreateCryptoModuleFactory PlatformID==WinCE");
				const string cryptoClassWin = "GALVONIA.Security.Cryptography.CE.CryptoModuleFactoryCE";
				
				// First try current assembly, this is useful for static binding (e.g. ASP.Net)
				Type cryptoType = Assembly.GetExecutingAssembly().GetType(cryptoClassWin);
				
				// If the CE class is not in this assembly, the named assembly is loaded; a missing
				// assembly makes Assembly.Load throw, and a missing type leaves cryptoType null.
				if(cryptoType == null)
				{
					// If type is not found, try dynamic reference assembly loading
		            _logger.Debug("CryptographyFactory.CreateCryptoModuleFactory loading CryptoModuleFactoryCE from Assembly GALVONIA.Security.Cryptography.CE");
					cryptoType =  Assembly.Load("GALVONIA.Security.Cryptography.CE").GetType(cryptoClassWin);
				}
				
                // Needs a public parameterless constructor; a null cryptoType makes CreateInstance
                // throw, and a type not implementing ICryptoModuleFactory fails the cast.
                factory = (ICryptoModuleFactory)Activator.CreateInstance(cryptoType);
            }
            else
			{
                _logger.Debug("CryptographyFactory.CreateCryptoModuleFactory PlatformID==default");
				
                const string cryptoClassWin = "GALVONIA.Security.Cryptography.Win32.CryptoModuleFactory";
				
				// First try current assembly, this is useful for static binding (e.g. ASP.Net)
				Type cryptoType = Assembly.GetExecutingAssembly().GetType(cryptoClassWin);
				
				// Same lookup order as the CE branch, against the Win32 assembly.
				if(cryptoType == null)
				{
					// If type is not found, try dynamic reference assembly loading
	                _logger.Debug("CryptographyFactory.CreateCryptoModuleFactory loading CryptoModuleFactory from Assembly GALVONIA.Security.Cryptography.Win32");
					cryptoType =  Assembly.Load("GALVONIA.Security.Cryptography.Win32").GetType(cryptoClassWin);
				}
				
                factory = (ICryptoModuleFactory)Activator.CreateInstance(cryptoType);
			}
            _logger.Debug("CryptographyFactory.CreateCryptoModuleFactory end");

            return factory;
        }

        public static ICryptoSettings CreatePlainCryptoSettings()
        {
            _logger.Debug("CryptographyFactory.CreatePlainCryptoSettings");
            return new CryptoSettingsImpl();
        }

        public static ICryptoCommChannel CreateTransparentCryptoCommChannel(Net.Sockets.ICommChannel commChannel, ICryptographyModule module)
        {
            _logger.Debug("CryptographyFactory.CreateTransparentCryptoCommChannel");
            return new CryptoCommChannel(commChannel, module);
        }

        public static ITripleDESSettings CreateTripleDESSettings(TripleDESKey key)
        {
            _logger.Debug("CryptographyFactory.CreateTripleDESSettings");
            return new TripleDESSettings(key);
        }
    }
}
