// Stands in for the school's shop services: product catalogue, images, variations and stock, saved cards, balances
// (PayPoint, dinner money, running-balance clubs), outstanding payments, instalment plans and order history.
using System.Text.Json;

namespace SchoolServer;

public static class StoreEndpoints
{
    public static void Map(WebApplication app)
    {
        var api = app.MapGroup("/api/v1").RequireToken();

        api.MapGet("/mcas/products/findProductCatalogue/{uid:int}/{sid:int}", (int uid, int sid, HttpContext ctx, SchoolState s) => Auth.DenyOther(ctx, uid) ?? PupilEndpoints.WithPupil(ctx, s, sid, p =>
        {
            lock (s.Sync)
            {
                var list = Shown(ctx.Caller().School, p).ToList();
                return new
                {
                    Table = list.GroupBy(x => (x.CategoryID, x.Category)).OrderBy(g => g.Key.Category)
                        .Select(g => new { ProductCategoryID = g.Key.CategoryID, ProductCategoryName = g.Key.Category, ProductCount = g.Count() }).ToList(),
                    Table1 = list.Select(x => new
                    {
                        ProductID = x.ID, ProductCode = x.Code, ProductName = x.Name, ProductCategoryID = x.CategoryID, ProductCategoryName = x.Category,
                        ProductDescription = x.Description, IsPublished = true, x.PerStudentLimit, PriceOption = x.Variations.Count > 0 ? 1 : x.PriceOption,
                        PriceOptionMin = x.PriceOption == 3 && x.PartPay ? x.MinPayment : x.PriceOption == 3 ? x.Total : x.Price,
                        PriceOptionMax = x.Total, AvailableQuantity = x.Variations.Count == 0 ? x.Stock : x.Variations.Any(v => v.Stock < 0) ? -1 : x.Variations.Sum(v => v.Stock),
                        RequiresParentalResponsibility = x.ParentalResponsibility, x.Deposit, NumberOfInstalments = x.Instalments.Count,
                        IsOfflinePaymentEnabled = x.Offline.ToString(), HasVariations = x.Variations.Count > 0,
                        ProductVariationPricing = x.Variations.Count == 0 ? null : x.Variations.Min(v => v.Price) == x.Variations.Max(v => v.Price)
                            ? Derived.Money(x.Variations[0].Price) : $"{Derived.Money(x.Variations.Min(v => v.Price))} - {Derived.Money(x.Variations.Max(v => v.Price))}",
                        x.ConsentRequired, x.ConsentMessage, IsPartPay = x.PartPay,
                        DisplayStartDate = Dates.Iso(Dates.Resolve(x.DisplayStart ?? "-365")), DisplayEndDate = Dates.Iso(Dates.Resolve(x.DisplayEnd ?? "+365"))
                    }).ToList()
                };
            }
        }));

        api.MapGet("/mcas/products/image/{pid:int}", (int pid, HttpContext ctx) =>
        {
            var product = ctx.Caller().School.Products.FirstOrDefault(x => x.ID == pid);
            return product?.Image == null ? Results.NotFound() : SchoolServerHost.JsonString("data:image/jpg;base64," + product.Image);
        });

        // Quantity = stock left (-1 unlimited); sold-out variations stay listed with 0.
        api.MapPost("/mcas/products/getProductVariations/{pid:int}/variations/{sid:int}", (int pid, int sid, HttpContext ctx, SchoolState s) => PupilEndpoints.WithPupil(ctx, s, sid, p =>
        {
            lock (s.Sync)
                return new { Table = (Shown(ctx.Caller().School, p).FirstOrDefault(x => x.ID == pid)?.Variations ?? new())
                    .Select(v => new { ProductVariationID = v.ID, ProductID = pid, v.Name, v.Price, Quantity = v.Stock }).ToList() };
        }));

        // Body: a JSON array with one wrapper per product id (any numeric property, or a bare number). Only stock-limited items are listed.
        api.MapPost("/mcas/orders/isItemInStock", async (HttpContext ctx, SchoolState s) =>
        {
            var b = await ctx.Body();
            var ids = b.ValueKind != JsonValueKind.Array ? new List<int>() : b.EnumerateArray().Select(e => e.ValueKind == JsonValueKind.Object
                ? e.EnumerateObject().Select(p => p.Value.ValueKind == JsonValueKind.Number ? p.Value.GetInt32() : int.TryParse(p.Value.Text(), out var v) ? v : 0).FirstOrDefault(v => v > 0)
                : int.TryParse(e.Text(), out var n) ? n : 0).ToList();
            lock (s.Sync)
            {
                var products = ctx.Caller().School.Products.Where(x => ids.Contains(x.ID)).ToList();
                return Results.Json(new
                {
                    Table = products.Where(x => x.Variations.Count == 0 && x.Stock >= 0).Select(x => new { ProductID = x.ID, ProductVariationID = 0, ProductName = x.Name, AvailableQuantity = x.Stock }).ToList(),
                    Table1 = products.SelectMany(x => x.Variations.Where(v => v.Stock >= 0).Select(v => new { ProductID = x.ID, ProductVariationID = v.ID, ProductName = $"{x.Name} ({v.Name})", AvailableQuantity = v.Stock })).ToList()
                });
            }
        });

        api.MapGet("/mcas/payments/getUserCardDetails/{uid:int}", (int uid, HttpContext ctx, SchoolState s) =>
        {
            var c = ctx.Caller();
            lock (s.Sync)
                return Auth.DenyOther(ctx, uid) ?? Results.Json(new
                {
                    CardsList = s.Seed.Cards.Where(x => x.SchoolID == c.School.ID && x.ContactID == uid).Select(x => new
                    {
                        UserCardDetailID = x.ID, TokenID = x.Token, CardType = x.Type, CardNumber = x.Last4, CardHolderName = x.Holder, x.ExpiryMonth, x.ExpiryYear
                    }).ToList()
                });
        });

        api.MapPost("/mcas/payments/deleteUserCardDetails/{id:int}", (int id, HttpContext ctx, SchoolState s) =>
        {
            var c = ctx.Caller();
            lock (s.Sync)
                return s.Seed.Cards.RemoveAll(x => x.ID == id && x.SchoolID == c.School.ID && x.ContactID == c.Contact.ID) > 0 ? Results.Json(true) : Results.NotFound();
        });

        // One row per running-balance club the pupil belongs to (ClubID 0 when none), each with the pupil's dinner balance.
        api.MapGet("/mcas/payments/getBalancesForStudents/{ids}", (string ids, HttpContext ctx, SchoolState s) =>
        {
            var c = ctx.Caller();
            lock (s.Sync)
                return Results.Json(Auth.Ids(ids).Select(id => PupilEndpoints.OwnPupil(c, s, id)).Where(p => p != null).SelectMany(p =>
                {
                    var dinner = Derived.DinnerBalance(s, c.School, p.ID, DateTime.Today);
                    var clubs = RunningClubs(s, c.School, p.ID).Select(x =>
                    {
                        var f = Derived.ClubAccountFigures(s, c.School.ID, x, p.ID);
                        return new { StudentID = p.ID, p.FirstName, p.LastName, ClubID = x.ID, ClubName = x.Name, ClubBalance = f.Paid - f.Cost, DinnerBalance = dinner };
                    }).ToList();
                    return clubs.Count > 0 ? clubs : new() { new { StudentID = p.ID, p.FirstName, p.LastName, ClubID = 0, ClubName = "", ClubBalance = 0m, DinnerBalance = dinner } };
                }).ToList());
        });

        api.MapGet("/students/{sid:int}/dinnerbalance", (int sid, HttpContext ctx, SchoolState s) =>
        {
            lock (s.Sync) return PupilEndpoints.WithPupil(ctx, s, sid, p => Derived.DinnerBalance(s, ctx.Caller().School, p.ID, DateTime.Today));
        });

        api.MapGet("/mcas/payments/getUserPayPointBalance", (HttpContext ctx, SchoolState s) =>
        {
            lock (s.Sync) return Results.Json(Derived.Balance(s, ctx.Caller().School.ID, Derived.PayPointAccount(ctx.Caller().Contact.ID)));
        });

        // The contact's PayPoint card number (Code 39): scheme prefix, school and contact.
        api.MapGet("/mcas/payments/getUserPayPointBarcode", (HttpContext ctx) =>
            SchoolServerHost.JsonString($"98263{ctx.Caller().School.ID}{ctx.Caller().Contact.ID:D7}"));

        api.MapGet("/mcas/payments/FindOutstandingPayments/{uid:int}/{sid:int}", (int uid, int sid, HttpContext ctx, SchoolState s) => Auth.DenyOther(ctx, uid) ?? PupilEndpoints.WithPupil(ctx, s, sid, p =>
        {
            lock (s.Sync)
                return new { Table = s.Seed.Orders.Where(o => o.SchoolID == p.SchoolID && o.ContactID == uid && o.State == "Awaiting Payment" && o.Lines.Any(l => l.PupilID == sid))
                    .OrderByDescending(o => o.ID).Select(o => new
                    {
                        OrderID = o.ID, OrderNumber = o.Number, OrderPrice = o.Total, OrderStatus = o.State,
                        ItemName = string.Join("<br />", o.Lines.Select(l => System.Net.WebUtility.HtmlEncode(l.Description))), StudentName = p.PreferredFullName
                    }).ToList() };
        }));

        // TotalOutstanding = the club balance (money paid in less booked sessions); negative when owed.
        api.MapGet("/mcas/payments/FindOutstandingBalances/{sid:int}", (int sid, HttpContext ctx, SchoolState s) => PupilEndpoints.WithPupil(ctx, s, sid, p =>
        {
            lock (s.Sync)
                return new { Table = RunningClubs(s, ctx.Caller().School, sid).Select(x =>
                {
                    var f = Derived.ClubAccountFigures(s, p.SchoolID, x, sid);
                    return new { ClubID = x.ID, ClubName = x.Name, NumberOfSessions = f.Sessions, TotalCost = f.Cost, PaymentReceived = f.Paid, TotalOutstanding = f.Paid - f.Cost };
                }).ToList() };
        }));

        api.MapGet("/mcas/payments/findProductsAndPaymentInstalments/{uid:int}/{sid:int}", (int uid, int sid, HttpContext ctx, SchoolState s) => Auth.DenyOther(ctx, uid) ?? PupilEndpoints.WithPupil(ctx, s, sid, p =>
        {
            lock (s.Sync)
            {
                var plans = s.Seed.Plans.Where(x => x.SchoolID == p.SchoolID && x.PupilID == sid).ToList();
                var rows = plans.SelectMany(x => x.Rows.Select(r =>
                {
                    var left = Derived.Remaining(s, p.SchoolID, r);
                    var order = s.Seed.Orders.LastOrDefault(o => o.State != "Failed" && o.Lines.Any(l => l.InstalmentID == r.ID));
                    return new
                    {
                        InstalmentGuid = x.Guid, PaymentInstalmentID = r.ID, InstalmentName = r.Name, InstalmentNumber = r.Number, Amount = x.PartPay ? left : r.Amount,
                        MinPaymentAmount = x.PartPay ? Math.Min(x.MinPayment, left) : r.Amount, DueDate = r.Due == null ? null : Dates.Iso(Dates.Resolve(r.Due)),
                        IsPaid = left == 0, IsPartPay = x.PartPay, OrderNumber = order?.Number, OrderStatus = order?.State,
                        ProductID = x.ItemID, ClubID = x.Kind == "Club" ? x.ItemID : 0, StudentID = sid, IsOfflinePaymentEnabled = x.Offline, x.ItemName, ItemType = x.Kind, Left = left
                    };
                }).ToList()).ToList();
                return new
                {
                    Table = plans.Select(x =>
                    {
                        var next = rows.Where(r => r.InstalmentGuid == x.Guid && r.Left > 0).OrderBy(r => r.InstalmentNumber).FirstOrDefault();
                        return new
                        {
                            InstalmentGuid = x.Guid, ProductID = x.ItemID, x.ItemName, TotalAmount = x.Rows.Sum(r => r.Amount), Instalments = x.Rows.Count,
                            NextPaymentDue = next?.DueDate, NextPaymentAmount = next?.Left ?? 0, ItemType = x.Kind
                        };
                    }).ToList(),
                    Table1 = rows
                };
            }
        }));

        api.MapGet("/mcas/orders/OrdersByUser/{uid:int}", (int uid, HttpContext ctx, SchoolState s) =>
        {
            var c = ctx.Caller();
            lock (s.Sync)
            {
                var orders = s.Seed.Orders.Where(o => o.SchoolID == c.School.ID && o.ContactID == uid).OrderByDescending(o => Dates.When(o.Date)).ToList();
                return Auth.DenyOther(ctx, uid) ?? Results.Json(new
                {
                    Table = orders.Select(o => new
                    {
                        OrderID = o.ID, OrderNumber = o.Number, OrderDate = Dates.Iso(Dates.When(o.Date)), OrderTotalAmount = o.Total, OrderStateDescription = o.State,
                        PaymentMethod = o.Method, OrderedBy = uid, OrderedByName = c.Contact.FullName, ItemCount = o.Lines.Sum(l => l.Qty),
                        o.TransactionID, AuthorizationCode = o.AuthCode, BankAuthorizationCode = o.AuthCode
                    }).ToList(),
                    Table1 = orders.SelectMany(o => o.Lines.Select(l => new { OrderID = o.ID, OrderItemDescription = l.Description, OrderItemPrice = l.Price, OrderItemQuantity = l.Qty })).ToList()
                });
            }
        });
    }

    /// <summary>Products on sale to the pupil today.</summary>
    public static IEnumerable<Product> Shown(School school, Pupil p) => school.Products.Where(x =>
        (x.YearGroups.Count == 0 || x.YearGroups.Contains(p.YearGroupID)) && Dates.Resolve(x.DisplayStart ?? "-365") <= DateTime.Today
        && Dates.Resolve(x.DisplayEnd ?? "+365") >= DateTime.Today);

    public static IEnumerable<Club> RunningClubs(SchoolState s, School school, int pupil) =>
        school.Clubs.Where(x => x.Price == "RunningBalance" && Derived.Place(s, school.ID, x.ID, pupil)?.Status == "Enrolled");
}
