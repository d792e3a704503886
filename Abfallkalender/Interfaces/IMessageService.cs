/*
 * Declares one awaitable way to show a text message.
 */
using System.Threading.Tasks;

namespace Abfallkalender.Interfaces
{
    public interface IMessageService
    {
        Task ShowAsync(string message);
    }
}
