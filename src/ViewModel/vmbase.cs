using SoldaNia.Model;

namespace SoldaNia.ViewModel
{
    /// <summary>
    /// Base of the view models
    /// </summary>
    class vmbase : modelBase
    {
    }
}
