/*
 * Shared base of the control interfaces: disposable, with an adjustable Margin.
 */
using System;
using System.Windows.Forms;

namespace Lantevex.QuataTor.SmartExtension.Interface.Controls
{
    public interface IControl : IDisposable
    {
        Padding Margin { get; set; }
    }
}
