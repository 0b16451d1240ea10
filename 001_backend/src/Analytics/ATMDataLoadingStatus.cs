/*
 * Load states; INITIAL, as the zero value, is every status field's default.
 */
namespace Analytics
{
    public enum ATMDataLoadingStatus 
    {
        INITIAL,
        LOADING,
        LOADED,
        FAILED,
    }
}
