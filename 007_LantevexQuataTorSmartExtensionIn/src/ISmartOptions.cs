/*
 * Disposable options contract, initialised with an options form and the app.
 */
using System;

namespace Lantevex.QuataTor.SmartExtension.Interface
{
    public interface ISmartOptions : IDisposable
    {
        bool Init(ISmartOptionsForm smartOptionsForm, IApp app);
    }
}
