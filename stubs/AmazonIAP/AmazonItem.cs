// Stand-in for the Prime31 Amazon In-App Purchasing plugin's AmazonItem (an item the store sells). Written for this project
// from how the game reads it, not Prime31's code. The stand-in store has no items, so none is ever made.
public class AmazonItem
{
    public string sku { get; }
    public string price { get; }
}
