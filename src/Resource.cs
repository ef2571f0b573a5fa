/*
 * Exposes the generated Android resource constants as the app's own Resource class.
 */
namespace ObbeRa;

public class Resource : global::_Microsoft.Android.Resource.Designer.ResourceConstant
{
    public Resource()
    {
    }
}
