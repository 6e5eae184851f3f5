/*
 * Loads all forms of one device-supported language from the resource paths and keeps them by form
 * name. While loading, the resources' ID provider is switched to that language and switched back
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics;
using GALVONIA.WelraNor.Hermes.Forms;
using GALVONIA.WelraNor.Hermes.Data;

namespace GALVONIA.WelraNor.Hermes.Resources
{
    internal class Forms
    {
        private ResourcesPathInfo _resInfo;

        private IResources _resources;

        private string _language;

        private IDictionary<string, GALVONIA.WelraNor.Hermes.Forms.Form> _formsByName = new Dictionary<string, GALVONIA.WelraNor.Hermes.Forms.Form>();

        public Forms(string lanugage, ResourcesPathInfo resInfo, IResources res)
        {
            Init(lanugage, resInfo, res);
        }

        public string Language
        {
            get { return _language; }
        }

        public IDictionary<string, GALVONIA.WelraNor.Hermes.Forms.Form> FromsByName
        {
            get { return _formsByName; }
        }

        /// <summary>
        /// The assertions only run in debug builds, so a release build does not reject an
        /// unsupported or empty language here.
        /// </summary>
        private void Init(string lanugage, ResourcesPathInfo resInfo, IResources res)
        {
            Debug.Assert(resInfo != null);
            Debug.Assert(lanugage != String.Empty);
            _resources = res;

            bool isDeviceSupportedLanguage = false;
            foreach (string supLang in resInfo.FormLanguages)
            {
                if (supLang == lanugage)
                {
                    isDeviceSupportedLanguage = true;
                    break;
                }
            }

            Debug.Assert(isDeviceSupportedLanguage);

            _language = lanugage;
            _resInfo = resInfo;


            string[] formFiles = _resInfo.GetFormPaths(_language);
            // A direct cast, so any IResources other than ResourcesImpl throws
            // InvalidCastException. The previous language is saved so it can be restored after the
            // loop.
            string origLang = ((ResourcesImpl)_resources).IDProvider.Language;
            ((ResourcesImpl)_resources).IDProvider.Language = _language;
            foreach (string file in formFiles)
            {
                string resxFilePath = string.Empty;
                GALVONIA.WelraNor.Hermes.Forms.Form form =
                    Frontend.LoadFormResource(file, _resources, ref resxFilePath);
                // Each form has GetCommands(true) called once, right after loading and before it
                // is stored.
                form.GetCommands(true);
                // Two forms with the same name make Add throw ArgumentException.
                _formsByName.Add(form.Name, form);
            }
            ((ResourcesImpl)_resources).IDProvider.Language = origLang;
        }
    }
}
