/*
 * Declares a platform hook that shows a text message to the user as a toast.
 */
namespace CalraRen.DependencyServices
{
    public interface IToast
    {
        void Show(string message);
    }
}
