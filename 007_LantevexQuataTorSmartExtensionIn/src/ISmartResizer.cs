/*
 * Smart resizer contract with paired Start and Stop calls.
 */
namespace Lantevex.QuataTor.SmartExtension.Interface
{
    public interface ISmartResizer
    {
        void Start();
        void Stop();
    }
}
