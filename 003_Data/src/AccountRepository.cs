/*
 * Stores one set of account credentials in a local XML config file and builds deferred web
 * requests for account creation, account checks and shape library listing. GetAccountCredentials
 * and SetAccountCredentials are mirror images: both use the same element names, the same
 * CurrentVersion and the same passphrase and salt, all resolved through ResourceStrings. The
 * request methods only wrap ApiClient calls in DelegateRequest objects built from the shared
 * RequestOptions. The endpoint URL is looked up only when a request runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using Lantevex.QuataTor.Common;
using Lantevex.QuataTor.Common.Model.Account;
using Lantevex.QuataTor.Common.Utilities;
using Lantevex.QuataTor.Common.Utilities.Logging;
using Lantevex.QuataTor.Common.Utilities.Requests;
using Lantevex.QuataTor.Data.Account;

internal sealed class AccountRepository : IAccountRepository
{
	/// <summary>
	/// Asked for a URL inside each request lambda, so the lookup happens when the request executes,
	/// not when it is created.
	/// </summary>
	private IServiceEndpoints endpoints;

	private RequestOptions requestOptions;

	/// <summary>
	/// Both dependencies are required; a null one throws ArgumentNullException before any field is
	/// set.
	/// </summary>
	public AccountRepository(IServiceEndpoints endpoints, RequestOptions requestOptions)
	{
		if (endpoints == null)
		{
			throw new ArgumentNullException(ResourceStrings.ResolveString(1128347499));
		}
		if (requestOptions == null)
		{
			throw new ArgumentNullException(ResourceStrings.ResolveString(1128347508));
		}
		this.endpoints = endpoints;
		this.requestOptions = requestOptions;
	}

	/// <summary>
	/// A missing file, an unreadable file, a missing root element, a bad version attribute or a
	/// newer version each log and return empty credentials. A username, once read, is kept even if
	/// the password then comes back empty.
	/// </summary>
	public AccountCredentials GetAccountCredentials()
	{
		AccountCredentials accountCredentials = new AccountCredentials();
		if (!File.Exists(Consts.AccountConfigFileName))
		{
			Logger.Verbose(ResourceStrings.ResolveString(1128347448));
			return accountCredentials;
		}
		XmlDocument xmlDocument;
		try
		{
			xmlDocument = LoadConfig(Consts.AccountConfigFileName);
		}
		catch (Exception ex)
		{
			Logger.Error(ResourceStrings.ResolveString(1128347629), ex);
			return accountCredentials;
		}
		XmlElement xmlElement = xmlDocument[ResourceStrings.ResolveString(1128347591)];
		if (xmlElement == null)
		{
			Logger.Error(ResourceStrings.ResolveString(1128347609));
			return accountCredentials;
		}
		Version version;
		try
		{
			// The attribute must parse as a Version; if it is absent or malformed, the Version
			// constructor throws and the catch returns empty credentials.
			version = new Version(xmlElement.GetAttribute(ResourceStrings.ResolveString(1128347545)));
		}
		catch (Exception ex2)
		{
			Logger.Error(ResourceStrings.ResolveString(1128347237), ex2);
			return accountCredentials;
		}
		// A file written by a newer version is refused outright rather than read with rules that
		// may not match it.
		if (version > CurrentVersion)
		{
			Logger.Error(ResourceStrings.ResolveString(1128347169));
			return accountCredentials;
		}
		XmlElement xmlElement2 = xmlElement[ResourceStrings.ResolveString(1128347342)];
		if (xmlElement2 != null)
		{
			accountCredentials.Username = xmlElement2.InnerText.Trim();
		}
		XmlElement xmlElement3 = xmlElement[ResourceStrings.ResolveString(1128347355)];
		if (xmlElement3 != null)
		{
			string text = xmlElement3.InnerText.Trim();
			// An empty password is left as it is, matching SetAccountCredentials, which writes an
			// empty password without encrypting it.
			if (text != string.Empty)
			{
				// Files older than CurrentVersion are decrypted with Rijndael and the sizes 32 and
				// 16. A failure there only clears the password. Current-version files use DES with
				// sizes 8 and 8, the same call SetAccountCredentials encrypts with, and that call
				// is not wrapped in a catch.
				if (version < new Version(ResourceStrings.ResolveString(1128347481)))
				{
					try
					{
						text = SymmetricEncryption.Decrypt<RijndaelManaged>(text, ResourceStrings.ResolveString(1128347308), AccountRepository.EncryptionSalt, 32, 16);
					}
					catch (Exception ex3)
					{
						Logger.Verbose(ResourceStrings.ResolveString(1128347321), ex3);
						text = string.Empty;
					}
				}
				else
				{
					text = SymmetricEncryption.Decrypt<DESCryptoServiceProvider>(text, ResourceStrings.ResolveString(1128347308), AccountRepository.EncryptionSalt, 8, 8);
				}
			}
			accountCredentials.Password = text;
		}
		return accountCredentials;
	}

	/// <summary>
	/// When both fields are null or empty, the stored file is removed rather than written, so a
	/// later GetAccountCredentials returns empty credentials.
	/// </summary>
	public void SetAccountCredentials(AccountCredentials accountCredentials)
	{
		if (string.IsNullOrEmpty(accountCredentials.Username) && string.IsNullOrEmpty(accountCredentials.Password))
		{
			if (File.Exists(Consts.AccountConfigFileName))
			{
				File.Delete(Consts.AccountConfigFileName);
			}
			return;
		}
		XmlDocument xmlDocument = new XmlDocument();
		XmlElement xmlElement = xmlDocument.AppendChild(xmlDocument.CreateElement(ResourceStrings.ResolveString(1128347591))) as XmlElement;
		// The version is stamped as CurrentVersion, so the next read takes the DES branch.
		xmlElement.SetAttribute(ResourceStrings.ResolveString(1128347545), AccountRepository.CurrentVersion.ToString());
		xmlElement.AppendChild(xmlDocument.CreateElement(ResourceStrings.ResolveString(1128347342))).InnerText = accountCredentials.Username;
		string password = accountCredentials.Password;
		if (password != string.Empty)
		{
			password = SymmetricEncryption.Encrypt<DESCryptoServiceProvider>(password, ResourceStrings.ResolveString(1128347308), AccountRepository.EncryptionSalt, 8, 8);
		}
		xmlElement.AppendChild(xmlDocument.CreateElement(ResourceStrings.ResolveString(1128347355))).InnerText = password;
		// A save failure is logged and swallowed; the caller gets no signal that nothing was
		// stored.
		try
		{
			SaveConfig(xmlDocument, Consts.AccountConfigFileName);
		}
		catch (Exception ex)
		{
			Logger.Error(ResourceStrings.ResolveString(1128346986), ex);
		}
	}

	/// <summary>
	/// Nothing is sent here; the returned request posts the captured arguments when executed and
	/// yields the Id of the created account. The two trailing numbers are passed through to
	/// DelegateRequest unchanged.
	/// </summary>
	public IRequest<string> AddAccount(string email, string name, string password)
	{
		return new DelegateRequest<string>(this.requestOptions, (ApiClient client) => client.Post<CreatedAccount>(new Uri(this.endpoints.GetAddAccountUrl()), new AccountInfo
		{
			EmailAddress = email,
			Name = name,
			Password = password
		}, string.Empty, string.Empty).Id, 0.44999998807907104, 0.10000000149011612);
	}

	public IRequest<AccountCheckResult> CheckAccount(string username, string password = null)
	{
		return new DelegateRequest<AccountCheckResult>(this.requestOptions, (ApiClient client) => client.Get<AccountCheckResult>(new Uri(this.endpoints.GetCheckAccountUrl(username, password)), string.Empty, string.Empty), 0.44999998807907104, 0.10000000149011612);
	}

	public IRequest<IEnumerable<ShapeLibraryItem>> GetShapeLibraries(AccountCredentials accountCredentials)
	{
		// Unlike the other two requests, this one passes the stored username and password as the
		// last two arguments of Get instead of empty strings.
		return new DelegateRequest<IEnumerable<ShapeLibraryItem>>(this.requestOptions, (ApiClient client) => client.Get<List<ShapeLibraryItem>>(new Uri(this.endpoints.GetShapeLibrariesUrl()), accountCredentials.Username, accountCredentials.Password), 0.44999998807907104, 0.10000000149011612);
	}

	/// <summary>
	/// PreserveWhitespace keeps the text nodes as written; the reader is disposed before returning,
	/// so the file is no longer held open.
	/// </summary>
	protected static XmlDocument LoadConfig(string path)
	{
		XmlDocument xmlDocument = new XmlDocument();
		xmlDocument.PreserveWhitespace = true;
		using (XmlReader xmlReader = XmlReader.Create(path))
		{
			xmlDocument.Load(xmlReader);
		}
		return xmlDocument;
	}

	protected static void SaveConfig(XmlDocument xmlDocument, string path)
	{
		// XmlWriter.Create creates or overwrites the file at path; the output is indented.
		using (XmlWriter xmlWriter = XmlWriter.Create(path, new XmlWriterSettings
		{
			Indent = true
		}))
		{
			xmlDocument.Save(xmlWriter);
		}
	}

	/// <summary>
	/// Serves both as the version written on save and as the cut-off between the Rijndael and DES
	/// password formats on load.
	/// </summary>
	private static readonly Version CurrentVersion = new Version(ResourceStrings.ResolveString(1128347481));

	/// <summary>
	/// UTF-8 bytes of a resource string, shared by the encrypt and decrypt calls; changing it makes
	/// every stored password unreadable.
	/// </summary>
	private static byte[] EncryptionSalt = Encoding.UTF8.GetBytes(ResourceStrings.ResolveString(1128347439));
}
