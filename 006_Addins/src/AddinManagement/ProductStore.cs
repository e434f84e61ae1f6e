/*
 * Loads per-product settings from registry subkeys of the current user into a map keyed by name
 * without case, decides which products are visible, and later fills in latest versions from an XML
 * feed fetched in the background. ProductManager is created on the first Instance call, and its
 * constructor runs the loading steps in a fixed order. ProductInfo holds each product's values,
 * orders by Order and compares dotted versions part by part; ServiceException is what
 * ServiceLocator throws.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Microsoft.Win32;
using System.Collections;
using System.Linq;
using System.Resources;
using System.Net;
using System.Xml;
using BranoMex.Everwood;

namespace AddinManagement
{
	public class ProductManager {
		static ProductManager instance;

		EventHandler failedToGetLatestProductVersions;
		EventHandler gotLatestProductVersions;

		/// <summary>
		/// A deferred query over the visibleProducts list: it is built before that list is filled,
		/// but each enumeration rereads the list and reruns ShowProduct, so it reflects products
		/// added later and versions set by the feed.
		/// </summary>
		readonly IEnumerable<ProductInfo> orderedProducts;

		// Keyed by registry key name, which the registry compares without case (Mono's also hands
		// the names back in lower case), so the Show and Hide For lists match them the same way.
		readonly Dictionary<string, ProductInfo> products = new Dictionary<string, ProductInfo>(StringComparer.OrdinalIgnoreCase);

		readonly List<ProductInfo> hiddenProducts = new List<ProductInfo>();
		readonly List<ProductInfo> visibleProducts = new List<ProductInfo>();

		private ProductManager() {
			orderedProducts = GetVisibleProducts().Where(ShowProduct).OrderBy(OrderProducts);

			// LoadShownProducts and CollectVisibleProducts work on the map this call fills, so the
			// order matters. Without IdeServices.Instance no product is flagged beforehand, so all
			// but those hidden by Hide For become visible.
			LoadWelcomeProducts();
			if (IdeServices.Instance != null) LoadShownProducts(IdeServices.Instance.ApplicationName);
			CollectVisibleProducts();
		}

		public static ProductManager Instance() {
			if (instance == null) instance = new ProductManager();
			return instance;
		}

		/// <summary>
		/// A dismissed product is listed again only once the feed reports a newer version; before
		/// any fetch its latest version is null, so it stays out.
		/// </summary>
		static bool ShowProduct(ProductInfo productInfo) {
			if (productInfo.IsDismissed())
				return productInfo.HasNewerVersion();
			else
				return true;
		}

		static int OrderProducts(ProductInfo productInfo) {
			return productInfo.Order();
		}

		/// <summary>
		/// IsInstalledAfterRelease needs both dates, so a visible product with a newer version and
		/// a missing date makes this false.
		/// </summary>
		bool AllUpToDate() {
			if (visibleProducts != null) {
				foreach (ProductInfo productInfo in visibleProducts) {
					if (productInfo.HasNewerVersion() && !productInfo.IsInstalledAfterRelease())
						return false;
				}
			}
			return true;
		}

		bool AnyHasNewerVersion() {
			if (visibleProducts != null) {
				foreach (ProductInfo productInfo in visibleProducts) {
					if (productInfo.HasNewerVersion())
						return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Hide For holds names separated by ';': "Everwood Pro;Everwood Lite" on product A flags A
		/// when either name is loaded, matched without case; flagged products stay out of
		/// visibleProducts, which is then sorted by Order.
		/// </summary>
		void CollectVisibleProducts() {
			foreach (ProductInfo productInfo in products.Values) {
				if (productInfo.HideFor() != null) {
					foreach (string hideFor in productInfo.HideFor().Split(';')) {
						if (products.ContainsKey(hideFor)) {
							productInfo.IsDuplicate(true);
							break;
						}
					}
				}
			}

			foreach (ProductInfo productInfo in products.Values) {
				if (!productInfo.IsDuplicate()) visibleProducts.Add(productInfo);
			}
			visibleProducts.Sort();
		}

		/// <summary>
		/// Flags every product first, then clears the flag only for value names under
		/// Show\&lt;ideVersion&gt; that match a loaded product and adds those to hiddenProducts;
		/// the values' data is ignored, and if the key is missing every product stays flagged.
		/// </summary>
		void LoadShownProducts(string ideVersion) {
			foreach (ProductInfo productInfo in products.Values)
				productInfo.IsDuplicate(true);
			hiddenProducts.Clear();

			var subkey = Registry.CurrentUser.OpenSubKey(@"Software\BranoMex\Everwood\Welcome\Show\" + ideVersion);
			if (subkey != null) {
				var valueNames = subkey.GetValueNames();
				foreach (string valueName in valueNames)
				{
					if (products.ContainsKey(valueName)) {
						products[valueName].IsDuplicate(false);
						hiddenProducts.Add(products[valueName]);
					}
				}
			}
			visibleProducts.Sort();
			hiddenProducts.Sort();
		}

		private void LoadWelcomeProducts() {
			var subkey = Registry.CurrentUser.OpenSubKey(@"Software\BranoMex\Everwood\Welcome\Products");
			if (subkey != null) {
				var subKeyNames = subkey.GetSubKeyNames();
				for (var index = 0; index < subKeyNames.Length; index++) {
					// Opened writable and kept on the product so DismissCurrentVersions can write
					// to it later.
					var productKey = Registry.CurrentUser.OpenSubKey(@"Software\BranoMex\Everwood\Welcome\Products\" + subKeyNames[index], true);
					if (productKey == null) continue;

					var product = new ProductInfo();
					product.RegistryKey(productKey);
					product.Name(subKeyNames[index]);
					var image = productKey.GetValue("Image") as string;
					if (System.IO.File.Exists(image)) product.Icon(new Bitmap(image));
					product.WikiUrl2(productKey.GetValue("Wiki URL") as string);
					product.DisplayName(productKey.GetValue("Display Name") as string);
					if (product.DisplayName() == null) product.DisplayName(product.Name());

					product.InstalledVersion(productKey.GetValue("Installed Version") as string);
					product.DismissedVersion(productKey.GetValue("Dismissed Version") as string);
					// Samples show unless Hide Samples reads exactly "1": an absent value falls
					// back to the char '0', giving "0"; a DWORD 1 gives "1" and hides them.
					product.ShowSamples(productKey.GetValue("Hide Samples", '0')?.ToString() != "1");

					product.IsDismissed(product.InstalledVersion() == product.DismissedVersion());
					// Only products with an Installed Version enter the map; others are built and
					// discarded, so they appear in no list.
					if (product.InstalledVersion() != null)
					{
						var versionParts = product.InstalledVersion().Split('.');
						int buildNumber;
						var isDev = versionParts.Length == 4 && int.TryParse(versionParts[2], out buildNumber) && buildNumber % 2 == 0;
						if (isDev)
						{
							product.IsPreview(true);
						}
						product.HideFor(productKey.GetValue("Hide For") as string);
						// Order must be a string value; a non-numeric string makes int.Parse throw
						// out of the constructor.
						if (productKey.GetValue("Order") != null) product.Order(int.Parse(productKey.GetValue("Order") as string));
						products[product.Name()] = product;
					}

					product.VideoUrl(productKey.GetValue("Video URL") as string);
				}
			}
		}

		/// <summary>
		/// Reads each Product child of the root and looks the product up first as "Name Edition",
		/// then as Name alone, so Name="Everwood" Edition="Pro" prefers a product keyed "Everwood
		/// Pro". Entries for products not loaded are skipped; an unparsable Released leaves the
		/// date unchanged.
		/// </summary>
		void SetLatestProductVersions(XmlDocument document) {
			if (document.DocumentElement == null) return;
			foreach (XmlNode node in document.DocumentElement)
			{
				var productElement = node as XmlElement;
				if (productElement == null) continue;
				if(productElement.LocalName != "Product") continue;

				var name = productElement.Attributes["Name"].Value;
				var edition = productElement.Attributes["Edition"]?.Value;
				var version = productElement.Attributes["LatestVersion"].Value;
				var release = productElement.Attributes["Released"].Value;
				var fullName = name;
				if (edition != null && edition.Length > 0) fullName += " " + edition;
				ProductInfo product = null;
				if (products.ContainsKey(fullName)) product = products[fullName];
				else if (products.ContainsKey(name)) product = products[name];
				if (product == null) continue;

				product.LatestVersion(version);
				DateTime releasedDate;
				if (DateTime.TryParse(release, out releasedDate)) product.ReleasedDate(releasedDate);
			}
		}

		/// <summary>
		/// Only the registry is written; IsDismissed is computed in LoadWelcomeProducts, so the
		/// change shows on the next load.
		/// </summary>
		public void DismissCurrentVersions() {
			foreach (ProductInfo productInfo in GetAllProducts())
			{
				productInfo.RegistryKey().SetValue("Dismissed Version", productInfo.InstalledVersion());
			}
		}

		/// <summary>
		/// Returns at once; the callback parses the response, stores latest versions, then raises
		/// the got event, or the failed event on web or XML errors. Handlers run on the thread that
		/// runs the callback, not necessarily the caller's.
		/// </summary>
		public void FetchLatestVersions() {
			var request = WebRequest.Create("https://products.example/api/productversions.xml");
			request.BeginGetResponse((x) => {
				try {
					var response = request.EndGetResponse(x);
					var document = new XmlDocument();
					document.XmlResolver = null;
					document.Load(response.GetResponseStream());
					SetLatestProductVersions(document);
					raise_OnGotLatestproductVersions(this, EventArgs.Empty);
				} catch (WebException) {
					raise_OnFailedToGetLatestProductVersions(this, EventArgs.Empty);
				} catch (XmlException) {
					raise_OnFailedToGetLatestProductVersions(this, EventArgs.Empty);
				}
			}, null);
		}

		public Dictionary<string, ProductInfo> ProductsByName() => products;

		public void AddFailedToGetLatestHandler(EventHandler handler) => failedToGetLatestProductVersions += handler;

		public void RemoveFailedToGetLatestHandler(EventHandler handler) => failedToGetLatestProductVersions -= handler;

		public void raise_OnFailedToGetLatestProductVersions(object sender, EventArgs e)
		{
			failedToGetLatestProductVersions?.Invoke(sender, e);
		}

		public void AddGotLatestHandler(EventHandler handler) => gotLatestProductVersions += handler;

		public void RemoveGotLatestHandler(EventHandler handler) => gotLatestProductVersions -= handler;

		public void raise_OnGotLatestproductVersions(object sender, EventArgs e)
		{
			gotLatestProductVersions?.Invoke(sender, e);
		}

		public IEnumerable<ProductInfo> GetAllProducts() => ProductsByName().Values;

		public List<ProductInfo> GetHiddenProducts() => hiddenProducts;

		public List<ProductInfo> GetVisibleProducts() => visibleProducts;

		public IEnumerable<ProductInfo> GetOrderedProducts() => orderedProducts;

		public bool HasPendingUpdates() => AnyHasNewerVersion();

		public bool GetAllProductsUpToDate() => AllUpToDate();
	}

	public class ServiceException : Exception {
		public ServiceException() : base() { }

		public ServiceException(string message)	: base(message) { }

		public ServiceException(string message, Exception innerException) : base(message, innerException) { }

		protected ServiceException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
	}

	public class ProductInfo : IComparable
	{
		private Image icon = null;
		private string name;
		private string displayName;
		private string hideFor;
		private bool isDuplicate;
		private int order = 0;
		private string installedVersion = null;
		private string dismissedVersion = null;
		private bool isPreview;
		private bool isDismissed;
		private string latestVersion = null;
		private DateTime? dismissedDate = null;
		private DateTime? installedDate = null;
		private DateTime? releasedDate = null;
		private string videoUrl;
		private string wikiUrl2;
		RegistryKey registryKey = null;
		private int rank;
		private bool showSamples = false;

		/// <summary>
		/// True only when both dates are set and the install is strictly later than the release.
		/// </summary>
		public bool IsInstalledAfterRelease()
		{
			if (installedDate != null && releasedDate != null) {
				return installedDate.GetValueOrDefault() > releasedDate.GetValueOrDefault();
			}
			return false;
		}

		/// <summary>
		/// Compares numerically part by part, treating missing or non-numeric parts as 0. Example:
		/// installed "2.9", latest "2.10.1": 2 equals 2, then 10 &gt; 9 gives true; "2.3" against
		/// "2.3.0" is equal and gives false.
		/// </summary>
		public bool HasNewerVersion()
		{
			int installed = 0;
			int latest = 0;
			if (installedVersion == null || latestVersion == null) return false;

			var installedParts = installedVersion.Split('.');
			var latestParts = latestVersion.Split('.');
			for (int k = 0; k < Math.Max(installedParts.Length, latestParts.Length); k++) {
				installed = 0;
				latest = 0;
				if (k < installedParts.Length) int.TryParse(installedParts[k], out installed);
				if (k < latestParts.Length) int.TryParse(latestParts[k], out latest);
				if (latest != installed) return latest > installed;
			}

			return false;
		}

		/// <summary>
		/// Orders by Order only, ascending, which is what visibleProducts.Sort uses; obj must be a
		/// ProductInfo.
		/// </summary>
		public int CompareTo(object obj)
		{
			return order.CompareTo((obj as ProductInfo).order);
		}

		public Image Icon() => icon;
		public void Icon(Image value) => icon = value;

		public string Name() => name;
		public void Name(string value) => name = value;

		public string DisplayName() => displayName;
		public void DisplayName(string value) => displayName = value;

		public string HideFor() => hideFor;
		public void HideFor(string value) => hideFor = value;

		public bool IsDuplicate() => isDuplicate;
		public void IsDuplicate(bool value) => isDuplicate = value;

		public int Order() => order;
		public void Order(int value) => order = value;

		public string InstalledVersion() => installedVersion;
		public void InstalledVersion(string value) => installedVersion = value;

		public string DismissedVersion() => dismissedVersion;
		public void DismissedVersion(string value) => dismissedVersion = value;

		public bool IsPreview() => isPreview;
		public void IsPreview(bool value) => isPreview = value;

		public bool IsDismissed() => isDismissed;
		public void IsDismissed(bool value) => isDismissed = value;

		public string LatestVersion() => latestVersion;
		public void LatestVersion(string value) => latestVersion = value;

		public DateTime? DismissedDate() => dismissedDate;
		public void DismissedDate(DateTime? value) => dismissedDate = value;

		public DateTime? InstalledDate() => installedDate;
		public void InstalledDate(DateTime? value) => installedDate = value;

		public DateTime? ReleasedDate() => releasedDate;
		public void ReleasedDate(DateTime? value) => releasedDate = value;

		public string VideoUrl() => videoUrl;
		public void VideoUrl(string value) => videoUrl = value;

		public string WikiUrl2() => wikiUrl2;
		public void WikiUrl2(string value) => wikiUrl2 = value;

		public RegistryKey RegistryKey() => registryKey;
		public void RegistryKey(RegistryKey value) => registryKey = value;

		public int Rank() => rank;
		public void Rank(int value) => rank = value;

		public bool ShowSamples() => showSamples;
		public void ShowSamples(bool value) => showSamples = value;
	}
}
