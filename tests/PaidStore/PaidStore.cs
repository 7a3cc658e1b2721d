// Test helper: switches the billing stand-in to paid, then starts the example as usual.
public static class PaidStore
{
    public static int Main(string[] args)
    {
        UnityEngine.Purchasing.UnityPurchasing.PayForTests();
        return Program.Main(args);
    }
}
