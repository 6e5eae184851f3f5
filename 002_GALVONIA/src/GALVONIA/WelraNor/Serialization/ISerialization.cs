using System.Xml;

namespace GALVONIA.WelraNor.Serialization
{
  /// <summary>
  /// Implemented through ICommand and ITelegram, so both commands and telegrams can be written to
  /// XML and read back.
  /// </summary>
  internal interface ISerialization
  {
    /// <summary>
    /// Initializes the command from the XML node (-> deserialization)
    /// </summary>
    /// <param name="node"></param>
    /// <returns></returns>
    bool InitFromXmlNode(XmlElement node);


    /// <summary>
    /// Serializes the command -> XML node
    /// </summary>
    /// <param name="bEncodeBinToBase64">indicates if in an xml tag binary data gets encoding using Base64 encoding</param>
    /// <returns></returns>
    XmlElement ToXmlNode(bool bEncodeBinToBase64);
  }
}
