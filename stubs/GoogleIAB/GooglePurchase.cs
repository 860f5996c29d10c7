// Stand-in for the Prime31 Google In-App Billing plugin's GooglePurchase (one purchase of a product). Written for this project
// from how the game reads it, not Prime31's code. The stand-in store cannot sign, so signature is empty.
using System.Collections.Generic;
using System.Text.Json;

public class GooglePurchase
{
    public string productId { get; private set; }
    /// <summary>The purchase data as the store hands it over (JSON).</summary>
    public string originalJson { get; private set; }
    public string signature { get; private set; }

    internal GooglePurchase(string productId, string purchaseToken)
    {
        this.productId = productId;
        originalJson = JsonSerializer.Serialize(new Dictionary<string, object>
        {
            { "productId", productId }, { "purchaseState", 0 }, { "purchaseToken", purchaseToken }
        });
        signature = "";
    }
}
