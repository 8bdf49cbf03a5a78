/*
 * Settings of one category as its local archive stores them, from name and sort order through
 * author and license details to price, trial limit and the hashes of its icon and screenshot.
 */
namespace Lantevex.QuataTor.Data.ShapeLibrary.Local.Config
{
	public interface ICategoryConfig
	{
		string Id { get; set; }
		string LastModifiedBy { get; set; }
		string Name { get; set; }
		/// <summary>
		/// An int here, where the web API's sub-category entity carries a nullable ShapeIconSize.
		/// </summary>
		int ShapeIconSize { get; set; }
		bool ShowShapeNames { get; set; }
		string SortKey { get; set; }
		string Slug { get; set; }
		string Author { get; set; }
		string AuthorWebsite { get; set; }
		string License { get; set; }
		string LicenseLink { get; set; }
		string Description { get; set; }
		string Tags { get; set; }
		bool IsPaid { get; set; }
		decimal Cost { get; set; }
		string IconHash { get; set; }
		string ScreenshotHash { get; set; }
		bool IsPublic { get; set; }
		bool IsFeatured { get; set; }
		int TrialShapesPerCategory { get; set; }
		bool IsExpanded { get; set; }
		int ShapeCount { get; set; }
	}
}
