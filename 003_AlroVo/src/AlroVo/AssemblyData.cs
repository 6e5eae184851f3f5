using System;
using System.Reflection;

namespace AlroVo
{
	class AssemblyData
	{
      /// <summary>
      /// Missing attributes give empty strings. The driver version comes from
      /// defaultWelraNorVersion when no driver assembly is given or it is the same as myAss.
      /// </summary>
      public static void GetData(Assembly myAss, Assembly welraNorAss, String defaultWelraNorVersion, out String title, out String myVersion, out String copyright, out String welraNorVersion, out String company)
		{
			Object[] attributes;
			// Each attribute is read from myAss only, and only the first instance found is used.
			attributes = myAss.GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
			if (attributes.Length > 0)
				title = ((AssemblyTitleAttribute)attributes[0]).Title;
			else
				title = String.Empty;

			attributes = myAss.GetCustomAttributes(typeof(AssemblyFileVersionAttribute), false);
			if (attributes.Length > 0)
				myVersion = "V" + ((AssemblyFileVersionAttribute)attributes[0]).Version;
			else
				myVersion = String.Empty;

			attributes = myAss.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
			if (attributes.Length > 0)
				copyright = ((AssemblyCopyrightAttribute)attributes[0]).Copyright;
			else
				copyright = String.Empty;


              // When there is no separate driver assembly, the caller's default version string is
              // logged and used.
              if (welraNorAss == null || myAss.Equals(welraNorAss))
              {
                  ZalmetroLog.WriteLine("welranor version: <" + defaultWelraNorVersion + ">");
                  welraNorVersion = "WelraNor: V" + defaultWelraNorVersion;
              }
			else
			{
              welraNorVersion = String.Empty;
              if (welraNorAss != null)
              {
                  String f = welraNorAss.FullName;
                  int idx = f.IndexOf("Version");
                  if (idx > -1)
                  {
                      int comma = f.IndexOf(",", idx);
                      if (comma < 0)
                          comma = f.Length;
                      ZalmetroLog.WriteLine("welranor version: <" + f + ">");

                      welraNorVersion = "WelraNor: " + f.Substring(idx, comma - idx);
                      welraNorVersion = welraNorVersion.Replace("Version=", "V");
                  }
              }
            }

            attributes = myAss.GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
			if (attributes.Length > 0)
				company = ((AssemblyCompanyAttribute)attributes[0]).Company;
			else
				company = String.Empty;
		}
	}
}
