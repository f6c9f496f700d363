// The client proxy of the FileServiceX web service, in the form a web reference named
// Publish.Basics.WebHttpX generates. Its address is the setting Publish_Basics_WebHttpX_FileServiceX.
namespace Publish.Basics.WebHttpX {
    
    
    [global::System.Web.Services.WebServiceBindingAttribute(Name="FileServiceXSoap", Namespace="http://tempuri.org/")]
    public partial class FileServiceX : global::System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <summary>
        /// The address is read from the settings in each constructor, so a setting changed before
        /// construction redirects every later call.
        /// </summary>
        public FileServiceX() {
            this.Url = global::MS.Properties.Settings.Default.Publish_Basics_WebHttpX_FileServiceX;
        }
        
        /// <summary>
        /// A SOAP document/literal wrapped call; the returned bytes travel base64-encoded in the
        /// XML and arrive as a byte array.
        /// </summary>
        [global::System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/DownloadFile", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=global::System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=global::System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: global::System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] DownloadFile(string username, string password, string filename) {
            // The three arguments are sent in this order, which must match the service's parameter
            // list.
            object[] results = this.Invoke("DownloadFile", new object[] {
                        username,
                        password,
                        filename});
            // The first result element holds the method's return value.
            return ((byte[])(results[0]));
        }
    }
}
