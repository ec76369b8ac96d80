/*
 * Exposes the static Global.cartListing collection to a bound view and raises PropertyChanged when
 * it or the visibility flag changes. No instance holds its own cart items, so every instance reads
 * and replaces the same list.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using BrabeBex.Models.Store;

namespace BrabeBex.Presentation.Store;

public class CartListingViewModel : INotifyPropertyChanged
{
    /// <summary>
    /// The cart list starts visible until a caller sets this to false.
    /// </summary>
    private bool _isCartListVisible = true;

    public bool IsCartListVisible
    {
        get { return _isCartListVisible; }
        set
        {
            _isCartListVisible = value;
            OnPropertyChanged(nameof(IsCartListVisible));
        }
    }

    public CartListingViewModel()
    {
        
    }
    
    public ObservableCollection<ProductInCartModel> CartItemsList
    {
        get
        {
            return Global.cartListing;
        }
        set
        {
            Serilog.Log.Logger
            .Information("Global.cartListing assigned: CartListingViewModel - CartItemsList");
            // The replacement is seen by every other reader of Global.cartListing, not only this
            // view model.
            Global.cartListing = value;
            OnPropertyChanged(nameof(CartItemsList));
        }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Bindings re-read the shared collection without it being replaced.
    /// </summary>
    public void RefreshView()
    {
        OnPropertyChanged(nameof(CartItemsList));
    }
    
    protected virtual void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
