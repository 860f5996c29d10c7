// Stand-in for the Prime31 Amazon In-App Purchasing plugin's AmazonReceipt (the receipt of a purchase). Written for this
// project from how the game reads it, not Prime31's code.
public class AmazonReceipt
{
    public string sku { get; private set; }
    public string token { get; private set; }

    internal AmazonReceipt(string sku, string token)
    {
        this.sku = sku;
        this.token = token;
    }
}
