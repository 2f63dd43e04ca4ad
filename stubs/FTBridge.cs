// STAND-IN for FTBridge, the vendor's licence client, which no package registry serves. It has no licence server
// to reach: every activation request is refused, in the XML form that the Installer parses.
public class FTBridge
{
    private readonly string key;
    private readonly string productCode;
    private string certificate = "";

    public FTBridge(string folder, string key, string productCode, int debug)
    {
        this.key = key;
        this.productCode = productCode;
    }

    public void ActivationRequest()
    {
        certificate = "<response><error><code>221</code><desc>Activation refused for product " + productCode +
            ": no licence server is reachable" + (string.IsNullOrEmpty(key) ? ", and no key was given" : "") + "</desc></error></response>";
    }

    public string GetXMLCertificate()
    {
        return certificate;
    }
}
