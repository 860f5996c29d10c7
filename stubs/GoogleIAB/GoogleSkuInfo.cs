// Stand-in for the Prime31 Google In-App Billing plugin's GoogleSkuInfo (a product's store details). Written for this project
// from how the game reads it, not Prime31's code. The stand-in store lists no sku details, so none is ever made.
public class GoogleSkuInfo
{
    public string productId { get; }
    public string price { get; }

    public override string ToString()
    {
        return "<GoogleSkuInfo> productId: " + productId + ", price: " + price;
    }
}
