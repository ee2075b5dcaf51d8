// Stand-in for Prism.Interactivity.InteractionRequest (Prism is not served): the code only
// creates the request, so it carries no members.
namespace Prism.Interactivity.InteractionRequest
{
    public interface INotification { }

    public class InteractionRequest<T> where T : INotification { }
}
