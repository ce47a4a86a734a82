using Plugin.InAppBilling;
using Plugin.InAppBilling.Abstractions;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TorlaDex.Model
{
    [Serializable()]
    public class PurchaseInfos
    {
        const string ID_PREMIUMBUNDLE = "ds_premiumbundle";
        const string ID_MONTHLY = "premium_monthly";
        public string ID { get; set; }
        public string ProductID { get; set; }
        public string PurchaseToken { get; set; }
        public string Payload { get; set; }
        public PurchaseState State { get; set; }
        public DateTime TransactionDate { get; set; }
        public PurchaseInfos() { }
        public PurchaseInfos(InAppBillingPurchase pur)
        {
            ID = pur.Id;
            ProductID = pur.ProductId;
            PurchaseToken = pur.PurchaseToken;
            Payload = pur.Payload;
            State = pur.State;
            TransactionDate = pur.TransactionDateUtc;
        }
        public static string GetAllPurchaseInfosText()
        {
            string text = "";
            string val = Settings.Load("ds_translation", "");
            if (val != "")
            {
                text += "\r\n" + val;
            }
            val = Settings.Load("ds_exercises", "");
            if (val != "")
            {
                text += "\r\n" + val;
            }
            val = Settings.Load("ds_flashcards", "");
            if (val != "")
            {
                text += "\r\n" + val;
            }
            val = Settings.Load("ds_links", "");
            if (val != "")
            {
                text += "\r\n" + val;
            }
            val = Settings.Load("ds_filereader", "");
            if (val != "")
            {
                text += "\r\n" + val;
            }
            val = Settings.Load("ds_strokeorder", "");
            if (val != "")
            {
                text += "\r\n" + val;
            }
            val = Settings.Load(ID_PREMIUMBUNDLE, "");
            if (val != "")
            {
                text += "\r\n" + val;
            }
            val = Settings.Load(ID_MONTHLY, "");
            if (val != "")
            {
                text += "\r\n" + val;
            }

            return text;
        }
        public void SavePurchase()
        {
            Settings.Save(ProductID, ToString());
            Modules m;
            if (ProductID == ID_MONTHLY)
            {
                m = Modules.Monthly;
            }
            else
            {
                m = Modules.PremiumBundle;
            }
            Settings.PurchaseInfo = this;
            if (State != PurchaseState.Canceled && State != PurchaseState.Failed)
            {
                Licensing.SavePurchase(m);
            }
            else
            {
                Licensing.RevokePurchase(m);
            }
        }
        public static async Task<string> GetPrice(Modules mod)
        {
            string price = "";
            try
            {
                if (mod == Modules.Monthly)
                {
                    price = (await CrossInAppBilling.Current.GetProductInfoAsync(ItemType.InAppPurchase, GetPurchaseID(mod))).First().LocalizedPrice;
                }
                else
                {
                    IEnumerable<InAppBillingProduct> items = await CrossInAppBilling.Current.GetProductInfoAsync(ItemType.InAppPurchase, GetPurchaseID(mod));
                    price = items.First().LocalizedPrice;
                }
            }
            catch (Exception)
            {
                switch (mod)
                {
                    case Modules.Translations:
                        price = "€5.99";
                        break;
                    case Modules.Exercises:
                        price = "€2.99";
                        break;
                    case Modules.Flashcards:
                        price = "€2.99";
                        break;
                    case Modules.Links:
                        price = "€2.99";
                        break;
                    case Modules.FileReader:
                        price = "€2.99";
                        break;
                    case Modules.StrokeOrder:
                        price = "€1.99";
                        break;
                    case Modules.PremiumBundle:
                        price = "€11.99";
                        break;
                    case Modules.PremiumBundle_Sale:
                        price = "€8.99";
                        break;
                    case Modules.Monthly:
                        price = "€1.99";
                        break;
                    default:
                        break;
                }
            }
            return price;
        }
        public static bool TryGetCurrencySymbol(string ISOCurrencySymbol, out string symbol)
        {
            symbol = CultureInfo.GetCultures(CultureTypes.AllCultures)
                .Where(c => !c.IsNeutralCulture)
                .Select(culture =>
                {
                    try
                    {
                        return new RegionInfo(culture.LCID);
                    }
                    catch
                    {
                        return null;
                    }
                })
                .Where(ri => ri != null && ri.ISOCurrencySymbol == ISOCurrencySymbol)
                .Select(ri => ri.CurrencySymbol)
                .FirstOrDefault();
            return symbol != null;

        }

        public override string ToString()
        {
            return string.Format("ID = {0}\nToken = {1}\nState = {2}\nDate = {3}", ID, PurchaseToken, State.ToString(), TransactionDate) + "\nPayload = " + Payload + "\nProductID = " + ProductID;
        }

        internal static string GetPurchaseID(Modules module)
        {
            if (module == Modules.Monthly)
            {
                return ID_MONTHLY;
            }
            return ID_PREMIUMBUNDLE;
        }

    }
}
