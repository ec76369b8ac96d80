// Stands in for the school's order services and the card payment provider behind them (3-D Secure page, hosted
// WorldPay page). The provider declines every card payment unless a test sets SchoolState.CardPaymentsSucceed.
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace SchoolServer;

public static class PaymentEndpoints
{
    static readonly string[] WorldPayOutcomes =
    {
        "Payment successful.", "Your payment was declined by the card provider.", "You cancelled the payment.",
        "The payment session expired.", "There was a problem taking your payment.", "Your payment is pending; the school will confirm your order."
    };

    public static void Map(WebApplication app)
    {
        var api = app.MapGroup("/api/v1").RequireToken();

        // Body {order, sagePayParameter, transferData}. A new order (OrderID 0) carries OrderItems; an existing offline
        // order (OrderID > 0) is paid with NewPaymentMethodID. Methods: 1 Online, 2 Offline, 3 PayPoint, 4 ClubTransfer.
        api.MapPost("/mcas/orders/startOrderProcess", async (HttpContext ctx, SchoolState s) =>
        {
            var c = ctx.Caller();
            var b = await ctx.Body();
            JsonElement o = b.Child("order"), card = b.Child("sagePayParameter"), transfer = b.Child("transferData");
            var existing = o.GetInt("OrderID") ?? 0;
            var method = transfer.ValueKind == JsonValueKind.Object ? "Balance Transfer" : Method(o.Get(existing > 0 ? "NewPaymentMethodID" : "PaymentMethodID"));
            lock (s.Sync)
            {
                Order order;
                if (existing > 0)
                {
                    order = s.Seed.Orders.FirstOrDefault(x => x.ID == existing && x.SchoolID == c.School.ID && x.ContactID == c.Contact.ID);
                    if (order == null) return Status("-1", "The order could not be found.");
                    if (order.Paid) return Status("ALREADYPAID", "This order has already been paid.", order);
                    if (order.State != "Awaiting Payment" || method is null or "Offline") return Status("-1", "This order cannot be paid this way.", order);
                }
                else
                {
                    if (o.GetInt("OrderedBy") != c.Contact.ID || method == null) return Status("-1", "The order is not valid.");
                    var (lines, error) = Lines(s, c, o.Child("OrderItems"));
                    if (error != null) return Status("-1", error);
                    var total = lines.Sum(l => l.Price * l.Qty);
                    if (total != o.GetDec("OrderTotalAmount")) return Status("-1", "The order total does not match its items.");
                    if (method == "Offline" && lines.FirstOrDefault(l => !OfflineAllowed(s, c.School, l)) is { } online)
                        return Status("-1", $"{online.Description} must be paid online.");
                    order = new Order { ID = ++s.NextId, SchoolID = c.School.ID, ContactID = c.Contact.ID, Date = Dates.Iso(DateTime.Now), Method = method, Total = total, Lines = lines };
                    s.Seed.Orders.Add(order);
                }
                order.Method = method;
                switch (method)
                {
                    case "Offline":
                        order.State = "Awaiting Payment";
                        Reserve(s, c.School, order);
                        return Status("1", "Your order has been placed. Please pay the school office.", order);
                    case "PayPoint":
                    case "Balance Transfer":
                        var account = method == "PayPoint" ? Derived.PayPointAccount(c.Contact.ID) : TransferAccount(s, c, transfer);
                        if (account == null || Available(s, c.School, account) < order.Total)
                            return Fail(order, "There is not enough money in the balance to pay for this order.");
                        s.Seed.Ledger.Add(new LedgerEntry { SchoolID = c.School.ID, Account = account, Date = Dates.Iso(DateTime.Now), Amount = -order.Total, Detail = $"Order {order.Number}" });
                        Complete(s, c.School, order);
                        return Status("1", "Thank you, your order has been paid.", order);
                }
                order.State = "Processing";
                // The id sent as threeDSServerTransID is 24 hex digits, not the 36-character UUID
                // form that EMV 3-D Secure uses for that field.
                order.TransactionID = Convert.ToHexString(RandomNumberGenerator.GetBytes(12));
                if (string.Equals(s.Settings(c.School).GetValueOrDefault("IsWorldPayEnabled"), "True", StringComparison.OrdinalIgnoreCase))
                    return Status("WORLDPAY", "Continue to the payment page.", order, worldPayUrl: $"{ctx.OwnAddress()}/worldpay/pay?OrderCode={order.Number}");
                var problem = CardDetails(s, c, card, order);
                if (problem != null) return Fail(order, problem);
                var creq = Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonSerializer.Serialize(new
                {
                    threeDSServerTransID = order.TransactionID, acsTransID = Guid.NewGuid(), messageType = "CReq", messageVersion = "2.1.0", challengeWindowSize = "05"
                })));
                return Status("2021", "3-D Secure authentication required.", order, acsUrl: $"{ctx.OwnAddress()}/provider/acs?ID={order.TransactionID}", cReq: creq,
                    token: order.NewCard?.Token ?? "");
            }
        });

        // After the 3-D Secure page: the provider's outcome for the transaction (settled now if the page was never shown).
        api.MapPost("/mcas/orders/after3DSecurityCheck", async (HttpContext ctx, SchoolState s) =>
        {
            var c = ctx.Caller();
            var b = await ctx.Body();
            lock (s.Sync)
            {
                var order = s.Seed.Orders.FirstOrDefault(x => x.ID == b.GetInt("OrderID") && x.TransactionID == b.Get("TransactionID") && x.ContactID == c.Contact.ID && x.SchoolID == c.School.ID);
                if (order == null) return Status("-1", "The transaction could not be found.");
                Settle(s, c.School, order);
                return order.Paid ? Status("0000", "Payment successful.", order) : Status("4026", "The card payment was not authorised.", order);
            }
        });

        // Return codes for the hosted page: success, failure, cancel, expiry, error, pending (kept per contact).
        api.MapPost("/mcas/orders/getEncryptedWorldPayReturns", (HttpContext ctx, SchoolState s) =>
        {
            var c = ctx.Caller();
            lock (s.Sync)
            {
                var key = (c.School.ID, c.Contact.ID);
                if (!s.WorldPayReturns.TryGetValue(key, out var codes))
                    s.WorldPayReturns[key] = codes = Enumerable.Range(0, 6).Select(i => i * 1000000 + RandomNumberGenerator.GetInt32(100000, 999999)).ToArray();
                return Results.Json(codes);
            }
        });

        api.MapPost("/mcas/orders/endOrderProcess/{code}/{ret}", (string code, string ret, HttpContext ctx, SchoolState s) =>
        {
            var c = ctx.Caller();
            lock (s.Sync)
            {
                var order = s.Seed.Orders.FirstOrDefault(x => x.Number == code && x.ContactID == c.Contact.ID && x.SchoolID == c.School.ID);
                if (order == null) return Status("-1", "The order could not be found.");
                var index = s.WorldPayReturns.TryGetValue((c.School.ID, c.Contact.ID), out var codes) ? Array.IndexOf(codes, int.TryParse(ret, out var r) ? r : -1) : -1;
                if (order.State == "Processing") Decline(order);
                return order.Paid ? Status("0000", WorldPayOutcomes[0], order)
                    : Status("-1", index > 0 ? WorldPayOutcomes[index] : "The payment could not be confirmed.", order);
            }
        });

        // The school's 3-D Secure page shown in the app's web view; the app polls getstatusfromapp().
        app.MapGet("/MCAS/MCSAppPayment.aspx", (string ID, SchoolState s) =>
        {
            lock (s.Sync)
            {
                var order = s.Seed.Orders.FirstOrDefault(x => x.TransactionID != null && x.TransactionID == ID);
                if (order != null) Settle(s, s.School(order.SchoolID), order);
                var status = $"orderId:{order?.Number ?? "ORD-0"},transactionId:{order?.TransactionID ?? "null"},status:{(order?.Paid == true ? "successfull" : "failed:Error")}";
                return Results.Content($"<html><body><h3>{(order?.Paid == true ? "Payment authorised" : "Payment not authorised")}</h3>" +
                    $"<p>{WebUtility.HtmlEncode(order?.Number)}</p><script>function getstatusfromapp(){{return \"{status}\";}}</script></body></html>", "text/html");
            }
        });

        // The card provider's challenge outcome for a transaction.
        app.MapMethods("/provider/acs", new[] { "GET", "POST" }, (string ID, SchoolState s) =>
        {
            // The CReq is never read here: any known transaction gets a plain-text verdict
            // straight away, while a real 3-D Secure access control server shows the cardholder a
            // challenge and answers with a CRes.
            lock (s.Sync)
                return s.Seed.Orders.Any(x => x.TransactionID == ID) ? Results.Text(s.CardPaymentsSucceed ? "Authenticated" : "Declined") : Results.NotFound();
        });

        // Hosted card page: the provider settles the order and sends the browser to the matching return URL.
        app.MapGet("/worldpay/pay", (string OrderCode, HttpContext ctx, SchoolState s) =>
        {
            lock (s.Sync)
            {
                var order = s.Seed.Orders.FirstOrDefault(x => x.Number == OrderCode && x.State == "Processing");
                if (order == null) return Results.NotFound();
                // The order is settled as soon as this page is requested, with no card form shown;
                // on a real WorldPay hosted page the shopper enters card details before there is
                // an outcome.
                Settle(s, s.School(order.SchoolID), order);
                string back = ctx.Request.Query[order.Paid ? "successURL" : "failureURL"];
                return string.IsNullOrEmpty(back) ? Results.Text(order.Paid ? "Authorised" : "Declined") : Results.Redirect(back);
            }
        });
    }

    static string Method(string v) => v switch
    {
        "1" or "Online" => "Card", "2" or "Offline" => "Offline", "3" or "PayPoint" => "PayPoint", "4" or "ClubTransfer" => "Balance Transfer", _ => null
    };

    static IResult Status(string code, string detail, Order o = null, string acsUrl = null, string cReq = null, string token = null, string worldPayUrl = null) =>
        Results.Json(new
        {
            StatusCode = code, StatusDetail = detail, InternalOrderID = o?.ID.ToString(), InternalOrderNumber = o?.Number, AcsUrl = acsUrl,
            TransactionId = o?.TransactionID, PaReq = (string)null, cReq, TokenID = token, WorldPayPaymentURL = worldPayUrl
        });

    static IResult Fail(Order order, string detail)
    {
        Decline(order);
        return Status("-1", detail, order);
    }

    static bool OfflineAllowed(SchoolState s, School school, OrderLine l) =>
        l.InstalmentID > 0 ? s.Seed.Plans.Any(p => p.Offline && p.Rows.Any(r => r.ID == l.InstalmentID))
        : l.Kind == "Product" ? school.Products.Any(p => p.ID == l.ItemID && p.Offline) : l.Kind == "Club" && school.Clubs.Any(k => k.ID == l.ItemID && k.Offline);

    /// <summary>What an account can pay now: dinner money less meals taken, a club balance less booked sessions, PayPoint as paid in.</summary>
    static decimal Available(SchoolState s, School school, string account)
    {
        var parts = account.Split(':');
        if (parts[0] == "dinner") return Derived.DinnerBalance(s, school, int.Parse(parts[1]), DateTime.Today);
        var club = parts[0] == "club" ? school.Clubs.FirstOrDefault(k => k.ID == int.Parse(parts[1])) : null;
        return Derived.Balance(s, school.ID, account) - (club == null ? 0 : Derived.ClubAccountFigures(s, school.ID, club, int.Parse(parts[2])).Cost);
    }

    /// <summary>The balance a transfer pays from: TransferFromSourceID -1 = dinner money, else a running-balance club.</summary>
    static string TransferAccount(SchoolState s, Caller c, JsonElement t)
    {
        var pupil = PupilEndpoints.OwnPupil(c, s, t.GetInt("TransferFromStudentID") ?? 0);
        var source = t.GetInt("TransferFromSourceID") ?? 0;
        if (pupil == null) return null;
        if (source == -1) return Derived.DinnerAccount(pupil.ID);
        return StoreEndpoints.RunningClubs(s, c.School, pupil.ID).Any(k => k.ID == source) ? Derived.ClubAccount(source, pupil.ID) : null;
    }

    /// <summary>Checks the saved card (TokenID) or the new card; a new card to save is kept on the order until paid.</summary>
    static string CardDetails(SchoolState s, Caller c, JsonElement p, Order order)
    {
        var token = p.Get("TokenID");
        var cvv = p.Get("securityCode") ?? "";
        if (cvv.Length is < 3 or > 4 || !cvv.All(char.IsDigit)) return "Please enter the card security code.";
        if (!p.GetBool("UseNewCard") && !string.IsNullOrEmpty(token))
            return s.Seed.Cards.Any(x => x.Token == token && x.ContactID == c.Contact.ID && x.SchoolID == c.School.ID) ? null : "The saved card could not be found.";
        var number = new string((p.Get("cardNumber") ?? "").Where(char.IsDigit).ToArray());
        var expiry = p.Get("expiryDate") ?? "";
        var luhn = number.Reverse().Select((ch, i) => i % 2 == 1 ? "0246813579"[ch - '0'] - '0' : ch - '0').Sum() % 10 == 0;
        if (number.Length is < 13 or > 19 || !luhn) return "The card number is not valid.";
        if (expiry.Length != 4 || !int.TryParse(expiry[..2], out var month) || !int.TryParse(expiry[2..], out var year) || month is < 1 or > 12
            || new DateTime(2000 + year, month, 1).AddMonths(1) <= DateTime.Today) return "The card has expired.";
        if (string.IsNullOrWhiteSpace(p.Get("cardholderName"))) return "Please enter the name on the card.";
        if (p.GetBool("SaveThisCard"))
            order.NewCard = new Card
            {
                SchoolID = c.School.ID, ContactID = c.Contact.ID, Holder = p.Get("cardholderName"), Last4 = number[^4..], Type = p.GetInt("cardType") ?? 1,
                ExpiryMonth = expiry[..2], ExpiryYear = year, Token = "{" + Guid.NewGuid().ToString().ToUpperInvariant() + "}"
            };
        return null;
    }

    /// <summary>Items of a new order, each checked against the records (price, stock, limits, places, amounts due).</summary>
    static (List<OrderLine>, string) Lines(SchoolState s, Caller c, JsonElement items)
    {
        var lines = new List<OrderLine>();
        if (items.ValueKind != JsonValueKind.Array) return (null, "The order has no items.");
        foreach (var i in items.EnumerateArray())
        {
            var pupil = PupilEndpoints.OwnPupil(c, s, i.GetInt("PersonID") ?? 0);
            var line = new OrderLine
            {
                PupilID = pupil?.ID ?? 0, Price = i.GetDec("OrderItemPrice"), Qty = i.GetInt("OrderItemQuantity") ?? 1, IsDeposit = i.GetBool("IsDeposit"),
                InstalmentID = i.GetInt("PaymentInstalmentID") ?? 0, IsPartPay = i.GetBool("IsPartPay"), VariationID = i.GetInt("ProductVariantID") ?? 0
            };
            var error = pupil == null ? "The order is for an unknown pupil." : line.Price <= 0 || line.Qty is < 1 or > 99 ? "An amount in the order is not valid."
                : Check(s, c.School, pupil, line, i, lines);
            if (error != null) return (null, error);
            lines.Add(line);
        }
        return lines.Count == 0 ? (null, "The order has no items.") : (lines, null);
    }

    static string Check(SchoolState s, School school, Pupil p, OrderLine line, JsonElement i, List<OrderLine> earlier)
    {
        var id = i.GetInt("ProductID") ?? 0;
        if (line.InstalmentID > 0)
        {
            var plan = s.Seed.Plans.FirstOrDefault(x => x.SchoolID == school.ID && x.PupilID == p.ID && x.Rows.Any(r => r.ID == line.InstalmentID));
            if (plan == null) return "The instalment could not be found.";
            var row = plan.Rows.First(r => r.ID == line.InstalmentID);
            var left = Derived.Remaining(s, school.ID, row) - earlier.Where(l => l.InstalmentID == row.ID).Sum(l => l.Price);
            (line.Kind, line.ItemID, line.Description) = (plan.Kind == "Club" ? "Club" : "Product", plan.ItemID, $"{plan.ItemName} - {row.Name}");
            if (left <= 0) return $"{line.Description} has already been paid.";
            return plan.PartPay ? (line.Price > left || line.Price < Math.Min(plan.MinPayment, left) ? $"Please pay between {Derived.Money(Math.Min(plan.MinPayment, left))} and {Derived.Money(left)}." : null)
                : line.Price != left ? $"The amount due for {line.Description} is {Derived.Money(left)}." : null;
        }
        switch (i.GetInt("OrderItemTypeID"))
        {
            case 2:
                (line.Kind, line.Description) = ("Dinner", $"Dinner money - {p.PreferredFullName}");
                var settings = s.Settings(school);
                var min = decimal.TryParse(settings.GetValueOrDefault("MCASMinimumDinnerDepositAmount"), System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out var m) ? m : 0;
                return settings.GetValueOrDefault("MCASApplyMinimumDinnerDeposit") == "True" && line.Price * line.Qty < min ? $"The minimum dinner money payment is {Derived.Money(min)}." : null;
            case 3:
                var x = StoreEndpoints.Shown(school, p).FirstOrDefault(v => v.ID == id);
                if (x == null) return "An item in the order is no longer on sale.";
                var variation = x.Variations.FirstOrDefault(v => v.ID == line.VariationID);
                if (x.Variations.Count > 0 && variation == null) return $"Please choose an option for {x.Name}.";
                (line.Kind, line.ItemID, line.Purchase, line.Description) = ("Product", x.ID, true, variation == null ? x.Name : $"{x.Name} ({variation.Name})");
                var stock = variation?.Stock ?? x.Stock;
                var same = earlier.Where(l => l.Kind == "Product" && l.ItemID == x.ID).ToList();
                if (stock >= 0 && same.Where(l => l.VariationID == line.VariationID).Sum(l => l.Qty) + line.Qty > stock) return $"{line.Description} is out of stock.";
                var bought = s.Seed.Orders.Where(o => o.SchoolID == school.ID && o.State != "Failed").SelectMany(o => o.Lines)
                    .Where(l => l.Purchase && l.Kind == "Product" && l.ItemID == x.ID && l.PupilID == p.ID).Sum(l => l.Qty);
                if (x.PerStudentLimit > 0 && bought + same.Where(l => l.PupilID == p.ID).Sum(l => l.Qty) + line.Qty > x.PerStudentLimit)
                    return $"{p.PreferredFullName} has reached the limit of {x.PerStudentLimit} for {x.Name}.";
                if (line.IsDeposit) line.Description += " (Deposit)";
                else if (x.PartPay && line.Price < x.Total) line.Description += " (Part Payment)";
                return (variation != null ? line.Price == variation.Price
                    : x.PriceOption == 2 ? line.Price >= x.Price && line.Price <= x.MaxPrice
                    : x.PriceOption == 3 ? (line.IsDeposit ? !x.PartPay && line.Price == x.Deposit : x.PartPay ? line.Price >= x.MinPayment && line.Price <= x.Total : line.Price == x.Total)
                    : line.Price == x.Price) ? null : $"The price of {x.Name} has changed.";
            case 1:
                var topUp = i.GetInt("RunningBalanceClubID") ?? 0;
                var club = school.Clubs.FirstOrDefault(k => k.ID == (topUp > 0 ? topUp : id) && (k.YearGroups.Count == 0 || k.YearGroups.Contains(p.YearGroupID)));
                if (club == null) return "The club or trip could not be found.";
                var place = Derived.Place(s, school.ID, club.ID, p.ID);
                if (topUp > 0)
                {
                    (line.Kind, line.ItemID, line.Description) = ("TopUp", club.ID, $"{club.Name} - balance top up ({p.PreferredFullName})");
                    return club.Price == "RunningBalance" && place?.Status == "Enrolled" ? null : $"{p.PreferredFullName} is not enrolled in {club.Name}.";
                }
                (line.Kind, line.ItemID, line.Purchase, line.Description) = ("Club", club.ID, true, club.Name + (line.IsDeposit ? " (Deposit)" : ""));
                if (place?.Status == "Enrolled") return $"{p.PreferredFullName} already has a place on {club.Name}.";
                if (place?.Status != "Hold" && Derived.FreePlaces(s, school.ID, club, p.ID) < 1) return $"{club.Name} is full.";
                return (line.IsDeposit ? club.Instalments.Count > 0 && line.Price == club.Instalments[0].Amount
                    : club.Price == "Variable" ? line.Price >= club.VariableMin
                    : club.PartPay ? line.Price >= club.MinPayment && line.Price <= club.Cost : line.Price == club.Cost) ? null : $"The price of {club.Name} has changed.";
        }
        return "An item in the order is not recognised.";
    }

    /// <summary>The provider's one answer for a pending card payment.</summary>
    static void Settle(SchoolState s, School school, Order order)
    {
        if (order.State != "Processing") return;
        if (!s.CardPaymentsSucceed) { Decline(order); return; }
        order.AuthCode = RandomNumberGenerator.GetInt32(100000, 999999).ToString();
        Complete(s, school, order);
    }

    static void Decline(Order order)
    {
        order.State = order.Reserved ? "Awaiting Payment" : "Failed";
        if (order.Reserved) order.Method = "Offline";
        order.NewCard = null;
    }

    static void Complete(SchoolState s, School school, Order order)
    {
        if (!order.Reserved) Reserve(s, school, order);
        foreach (var l in order.Lines.Where(l => l.Kind is "Dinner" or "TopUp"))
            s.Seed.Ledger.Add(new LedgerEntry
            {
                SchoolID = school.ID, Account = l.Kind == "Dinner" ? Derived.DinnerAccount(l.PupilID) : Derived.ClubAccount(l.ItemID, l.PupilID),
                Date = Dates.Iso(DateTime.Now), Amount = l.Price * l.Qty, Detail = $"{order.Method} payment {order.Number}"
            });
        (order.Paid, order.State) = (true, "Completed");
        if (order.NewCard != null)
        {
            order.NewCard.ID = ++s.NextId;
            s.Seed.Cards.Add(order.NewCard);
            order.NewCard = null;
        }
    }

    /// <summary>Takes stock, gives club places and sets up instalment plans; a deposit or part payment pays the plan's first row.</summary>
    static void Reserve(SchoolState s, School school, Order order)
    {
        foreach (var l in order.Lines)
        {
            if (!l.Purchase) continue;
            if (l.Kind == "Product" && school.Products.FirstOrDefault(x => x.ID == l.ItemID) is { } x)
            {
                var v = x.Variations.FirstOrDefault(y => y.ID == l.VariationID);
                if (v != null && v.Stock >= 0) v.Stock -= l.Qty;
                else if (v == null && x.Stock >= 0) x.Stock -= l.Qty;
                if (l.IsDeposit || x.PartPay && l.Price < x.Total)
                    l.InstalmentID = Plan(s, school, l, "Product", x.Name, x.PartPay, x.MinPayment, x.Offline,
                        x.PartPay ? new() { new Due { Amount = x.Total } } : x.Instalments.Prepend(new Due { Amount = x.Deposit, Date = order.Date }).ToList());
            }
            else if (l.Kind == "Club" && school.Clubs.FirstOrDefault(k => k.ID == l.ItemID) is { } club)
            {
                s.Seed.ClubPlaces.RemoveAll(p => p.SchoolID == school.ID && p.ClubID == club.ID && p.PupilID == l.PupilID);
                s.Seed.ClubPlaces.Add(new ClubPlace { ID = ++s.NextId, SchoolID = school.ID, ClubID = club.ID, PupilID = l.PupilID, ContactID = order.ContactID, Status = "Enrolled", Since = order.Date });
                if (l.IsDeposit || club.PartPay && l.Price < club.Cost)
                    l.InstalmentID = Plan(s, school, l, "Club", club.Name, club.PartPay, club.MinPayment, club.Offline, club.PartPay ? new() { new Due { Amount = club.Cost } } : club.Instalments);
            }
        }
        order.Reserved = true;
    }

    static int Plan(SchoolState s, School school, OrderLine l, string kind, string name, bool partPay, decimal min, bool offline, List<Due> dues)
    {
        var plan = new PaymentPlan
        {
            Guid = Guid.NewGuid().ToString(), SchoolID = school.ID, PupilID = l.PupilID, Kind = kind, ItemID = l.ItemID, ItemName = name, PartPay = partPay, MinPayment = min, Offline = offline,
            Rows = dues.Select((d, n) => new PlanRow { ID = ++s.NextId, Number = n + 1, Name = partPay ? "Balance" : n == 0 ? "Deposit" : $"Instalment {n + 1}", Amount = d.Amount, Due = d.Date }).ToList()
        };
        s.Seed.Plans.Add(plan);
        return plan.Rows[0].ID;
    }
}
