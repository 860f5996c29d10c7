// Stand-in for the Yerdy SDK's YerdyPurchase (a real-money purchase to report) and its store kinds YerdyPurchaseGoogle and
// YerdyPurchaseAmazon. Written for this project from how the game makes them, not Yerdy's code: they hold what the game
// passes and describe it in Yerdy's log lines.
public abstract class YerdyPurchase
{
    readonly string productId, price, receipt;
    readonly bool isSandboxed;

    protected YerdyPurchase(string productId, string price, string receipt, bool isSandboxed)
    {
        this.productId = productId;
        this.price = price;
        this.receipt = receipt;
        this.isSandboxed = isSandboxed;
    }

    public override string ToString()
    {
        return productId + " at " + price + (isSandboxed ? " (sandbox)" : "") + ", receipt " + receipt;
    }
}

public class YerdyPurchaseGoogle : YerdyPurchase
{
    readonly string signature;

    public YerdyPurchaseGoogle(string productId, string price, string receipt, string signature, bool isSandboxed)
        : base(productId, price, receipt, isSandboxed)
    {
        this.signature = signature;
    }

    public override string ToString()
    {
        return "Google " + base.ToString() + ", signature " + signature;
    }
}

public class YerdyPurchaseAmazon : YerdyPurchase
{
    readonly string amazonUser;

    public YerdyPurchaseAmazon(string productId, string price, string receipt, string amazonUser, bool isSandboxed)
        : base(productId, price, receipt, isSandboxed)
    {
        this.amazonUser = amazonUser;
    }

    public override string ToString()
    {
        return "Amazon " + base.ToString() + ", user " + amazonUser;
    }
}
