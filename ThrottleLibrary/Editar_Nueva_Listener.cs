/*
 * Declares the callback that forms implement so their application lists can be rebuilt.
 */
namespace ThrottleLibrary
{
    public interface Editar_Nueva_Listener
    {
        void LoadCategories();
    }
}
