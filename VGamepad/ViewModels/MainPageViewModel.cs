/*
 * An empty view-model class with no members.
 */
namespace VGamepad.ViewModels
{
    public class MainPageViewModel
    {
    }
}
