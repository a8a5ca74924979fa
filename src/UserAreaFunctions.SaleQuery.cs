using System.Collections.Generic;

namespace SupportLib
{
    public partial class UserAreaFunctions
    {
        private sealed partial class SaleQuery
        {
            /// <summary>
            /// Adds the user's sales of the product's type id in this table (none when the table
            /// has no entry for the product) for the given set, skipping ids already in Sales.
            /// </summary>
            public void GetPurchases(Dictionary<string, string> table, string saleSet)
            {
                string typeId;
                if (!table.TryGetValue(ProductName, out typeId))
                    return;

                ErrCode errCode;
                var sales = Owner.GetSalesForUser(Login, Password, typeId, ProductValue, saleSet, out errCode);
                if (sales == null)
                    return;

                foreach (var sale in sales)
                {
                    if (!Sales.Exists(s => s.Id == sale.Id))
                        Sales.Add(sale);
                }
            }
        }
    }
}
