using System;
using System.ComponentModel;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using Lantevex.QuataTor.Common.Localization;
using Lantevex.QuataTor.Common.Model.ShapeLibrary;
using Lantevex.QuataTor.UI.ShapeLibraryDownloadForm.Controls.WebBrowser.ProtocolHandler.Native;

namespace Lantevex.QuataTor.UI.ShapeLibraryDownloadForm.Controls.WebBrowser
{
	/// <summary>
	/// Shows the preview page of a catalogue category. The page and its picture come from this
	/// control through <see cref="ShapeDownloadProtocol"/>; the page's button calls
	/// <see cref="PageScript.Download"/>, which raises <see cref="CategoryDownload"/>.
	/// </summary>
	public sealed class CategoryWebBrowser : System.Windows.Forms.WebBrowser
	{
		private const string Scheme = "shapelibrary";
		private static readonly ShapeDownloadProtocol Protocol = new ShapeDownloadProtocol(Scheme);
		private static bool registered;
		private ICategory model;
		private string pageUrl;
		private int pageCount;

		public CategoryWebBrowser()
		{
			ObjectForScripting = new PageScript(this);
			Protocol.AddRequestHandler(OnPageRequest);
		}

		public event EventHandler CategoryDownload;

		/// <summary>
		/// Each category gets a new page address, so the browser never shows a cached page or picture
		/// of the previous one.
		/// </summary>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ICategory Model
		{
			get { return model; }
			set
			{
				model = value;
				if (model == null)
				{
					pageUrl = null;
					Navigate("about:blank");
					return;
				}
				Register();
				pageUrl = string.Format("{0}://{1}.{2}/", Scheme, GetHashCode(), ++pageCount);
				Navigate(pageUrl);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				Protocol.RemoveRequestHandler(OnPageRequest);
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Registers the protocol for this process once. urlmon exists on Windows only; elsewhere
		/// (Mono) nothing serves the page and the browser stays empty.
		/// </summary>
		private static void Register()
		{
			if (registered)
			{
				return;
			}
			IInternetSession session;
			try
			{
				NativeMethods.CoInternetGetSession(0, out session, 0);
			}
			catch (DllNotFoundException)
			{
				return;
			}
			Guid id = typeof(ShapeDownloadProtocol).GUID;
			session.RegisterNameSpace(new ProtocolFactory(), ref id, Scheme, 0, IntPtr.Zero, 0);
			registered = true;
		}

		private void OnPageRequest(object sender, ShapeDataEventArgs e)
		{
			ICategory category = model;
			if (category == null || pageUrl == null || !e.GetName().StartsWith(pageUrl))
			{
				return;
			}
			if (e.GetName() == pageUrl)
			{
				e.SetLabel("text/html");
				e.SetData(new MemoryStream(Encoding.UTF8.GetBytes(CreatePage(category))));
			}
			else if (category.Screenshot != null)
			{
				var stream = new MemoryStream();
				category.Screenshot.Save(stream, ImageFormat.Png);
				stream.Position = 0;
				e.SetLabel("image/png");
				e.SetData(stream);
			}
		}

		private static string CreatePage(ICategory category)
		{
			string description = string.IsNullOrEmpty(category.Description) ? Strings.MissingDownloadDescription : category.Description;
			return string.Format(
				"<html><head><meta charset=\"utf-8\"></head><body style=\"font-family:Segoe UI,sans-serif\"><h2>{0}</h2>" +
				"<button onclick=\"window.external.Download()\">{1}</button><p>{2}</p><p>{3} {4}</p>{5}</body></html>",
				WebUtility.HtmlEncode(category.Name), WebUtility.HtmlEncode(Strings.DownloadNow), WebUtility.HtmlEncode(description),
				WebUtility.HtmlEncode(Strings.DownloadTags), WebUtility.HtmlEncode(category.Tags),
				category.Screenshot != null ? "<img src=\"screenshot.png\">" : string.Empty);
		}

		/// <summary>
		/// The object the page reaches as <c>window.external</c> (public, as COM must see it).
		/// </summary>
		[ComVisible(true)]
		public sealed class PageScript
		{
			private readonly CategoryWebBrowser owner;

			internal PageScript(CategoryWebBrowser owner)
			{
				this.owner = owner;
			}

			public void Download()
			{
				if (owner.CategoryDownload != null)
				{
					owner.CategoryDownload(owner, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Hands urlmon the one protocol object for every request of the scheme.
		/// </summary>
		private sealed class ProtocolFactory : IClassFactory
		{
			public void CreateInstance(object pUnkOuter, ref Guid riid, out object ppvObject)
			{
				ppvObject = Protocol;
			}

			public void LockServer(bool fLock)
			{
			}
		}
	}
}
