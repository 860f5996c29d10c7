// Stand-in for the Prime31 Amazon In-App Purchasing plugin's AmazonReceipt (the receipt of a purchase). Written for this
// project from how the game reads it, not Prime31's code. The stand-in takes no payment, so none is ever made.
public class AmazonReceipt
{
    public string sku { get; }
    public string token { get; }
}
