/*
 * Holds the display fields of a shop item's header: title, rating, icon and poster paths, price,
 * and the text and enabled state of the get button. Each setter stores its value and then calls
 * the base Update with no equality check, so every assignment calls it, even of an unchanged
 * value.
 */
namespace SwiftHub.ViewModel.Pages.Shop.ItemDetails;

public class ItemHeaderViewModel : BaseViewModel
{
    private string _title;
    private double _rating;
    private string _imagePath;
    private string _posterImagePath;
    private decimal _price;
    private string _gettingButtonText;
    private bool _isEnableGetting;

    public string Title
    {
        get => _title;
        set
        {
            _title = value;
            Update();
        }
    }
    public double Rating
    {
        get => _rating;
        set
        {
            _rating = value;
            Update();
        }
    }
    public string ImagePath
    {
        get => _imagePath;
        set
        {
            _imagePath = value;
            Update();
        }
    }
    public string PosterImagePath
    {
        get => _posterImagePath;
        set
        {
            _posterImagePath = value;
            Update();
        }
    }
    public decimal Price
    {
        get => _price;
        set
        {
            _price = value;
            Update();
        }
    }
    public string GettingButtonText
    {
        get => _gettingButtonText;
        set
        {
            _gettingButtonText = value;
            Update();
        }
    }
    public bool IsEnableGetting
    {
        get => _isEnableGetting;
        set
        {
            _isEnableGetting = value;
            Update();
        }
    }
}
