// Stand-in for Stans Assets Android Native (Google Play in-app billing): connects and knows the products
// added, but no payment can be made here: every purchase is answered unpaid (a failed BillingResult) and
// the inventory holds no purchase. Only a test's own call (TestCompleteNextPurchase) makes one succeed.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum GooglePurchaseState
{
    PURCHASED,
    CANCELED
}

public class GoogleProductTemplate
{
    public string SKU;
    public string Title;
    public string LocalizedPrice;
}

public class GooglePurchaseTemplate
{
    public string SKU;
    public GooglePurchaseState State;
}

public class BillingResult
{
    int response;
    string message;
    GooglePurchaseTemplate purchase;

    public BillingResult(int response, string message)
        : this(response, message, null)
    {
    }

    public BillingResult(int response, string message, GooglePurchaseTemplate purchase)
    {
        this.response = response;
        this.message = message;
        this.purchase = purchase;
    }

    public int Response
    {
        get { return response; }
    }

    public string Message
    {
        get { return message; }
    }

    public bool IsSuccess
    {
        get { return response == AndroidInAppPurchaseManager.BILLING_RESPONSE_RESULT_OK; }
    }

    public GooglePurchaseTemplate Purchase
    {
        get { return purchase; }
    }
}

public class AndroidInventory
{
    List<GoogleProductTemplate> products = new List<GoogleProductTemplate>();
    List<GooglePurchaseTemplate> purchases = new List<GooglePurchaseTemplate>();

    public List<GoogleProductTemplate> Products
    {
        get { return products; }
    }

    public List<GooglePurchaseTemplate> Purchases
    {
        get { return purchases; }
    }
}

public class AndroidInAppPurchaseManager
{
    // Google Play billing response codes
    public const int BILLING_RESPONSE_RESULT_OK = 0;
    public const int BILLING_RESPONSE_RESULT_ITEM_UNAVAILABLE = 4;
    public const int BILLING_RESPONSE_RESULT_ERROR = 6;

    public static event Action<BillingResult> ActionProductPurchased;
    public static event Action<BillingResult> ActionBillingSetupFinished;
    public static event Action<BillingResult> ActionRetrieveProducsFinished;

    static AndroidInAppPurchaseManager client;
    static List<string> testPaidSkus = new List<string>();

    List<string> productIds = new List<string>();
    AndroidInventory inventory = new AndroidInventory();
    bool isConnected;
    bool isProductRetrievingInProcess;

    public static AndroidInAppPurchaseManager Client
    {
        get
        {
            if (client == null)
            {
                client = new AndroidInAppPurchaseManager();
            }
            return client;
        }
    }

    public void AddProduct(string SKU)
    {
        if (string.IsNullOrEmpty(SKU) || productIds.Contains(SKU))
        {
            return;
        }
        productIds.Add(SKU);
    }

    public void Connect()
    {
        // Connect succeeds at once and every time, unlike Google Play billing, which binds to the
        // Play service asynchronously and can report a failed setup.
        isConnected = true;
        Debug.Log("Billing: connected, " + productIds.Count + " products");
        if (ActionBillingSetupFinished != null)
        {
            ActionBillingSetupFinished(new BillingResult(BILLING_RESPONSE_RESULT_OK, "Setup successful."));
        }
    }

    public bool IsConnected
    {
        get { return isConnected; }
    }

    public bool IsProductRetrievingInProcess
    {
        get { return isProductRetrievingInProcess; }
    }

    public AndroidInventory Inventory
    {
        get { return inventory; }
    }

    // the store holds no details (title, price) for the products: each is known by its SKU only
    public void RetrieveProducDetails()
    {
        BillingResult result;
        isProductRetrievingInProcess = true;
        if (!isConnected)
        {
            result = new BillingResult(BILLING_RESPONSE_RESULT_ERROR, "Billing is not connected.");
        }
        else
        {
            inventory.Products.Clear();
            foreach (var sku in productIds)
            {
                var product = new GoogleProductTemplate();
                product.SKU = sku;
                // The title is just the SKU and the price is empty here, whereas Google Play
                // returns each product's store title and localized price.
                product.Title = sku;
                product.LocalizedPrice = string.Empty;
                inventory.Products.Add(product);
            }
            result = new BillingResult(BILLING_RESPONSE_RESULT_OK, "Products retrieved.");
        }
        isProductRetrievingInProcess = false;
        if (ActionRetrieveProducsFinished != null)
        {
            ActionRetrieveProducsFinished(result);
        }
    }

    public void Purchase(string SKU)
    {
        var purchase = new GooglePurchaseTemplate();
        purchase.SKU = SKU;
        purchase.State = GooglePurchaseState.CANCELED;
        BillingResult result;
        if (!isConnected)
        {
            result = new BillingResult(BILLING_RESPONSE_RESULT_ERROR, "Billing is not connected.", purchase);
        }
        else if (!productIds.Contains(SKU))
        {
            result = new BillingResult(BILLING_RESPONSE_RESULT_ITEM_UNAVAILABLE, "Unknown product " + SKU + ".", purchase);
        }
        else if (testPaidSkus.Remove(SKU))
        {
            purchase.State = GooglePurchaseState.PURCHASED;
            inventory.Purchases.Add(purchase);
            result = new BillingResult(BILLING_RESPONSE_RESULT_OK, "Purchase successful (test).", purchase);
        }
        else
        {
            // Unlike Google Play, no purchase dialog is shown: a known SKU not marked by
            // TestCompleteNextPurchase gets error code 6 and is never added to the inventory.
            result = new BillingResult(BILLING_RESPONSE_RESULT_ERROR, "Not paid: no payment can be made here.", purchase);
        }
        Debug.Log("Billing: purchase " + SKU + ": " + result.Response + " " + result.Message);
        if (ActionProductPurchased != null)
        {
            ActionProductPurchased(result);
        }
    }

    // TESTS ONLY: the next purchase of this SKU is paid. Nothing in the game or the example calls this.
    public static void TestCompleteNextPurchase(string sku)
    {
        testPaidSkus.Add(sku);
    }

    // tests: the products the game added
    public static IList<string> AddedProducts
    {
        get { return Client.productIds; }
    }
}
