using LocoSonos.Ffi.Model;

namespace LocoSonos.Shell;

/// <summary>Pure helpers for the browse tree: object-id conventions, action labels, and the jump bar's letters.</summary>
public static class BrowseTypes
{
	/// <summary>Play actions in the context menu's fixed order.</summary>
	public static readonly PlayAction[] MenuActions =
		[PlayAction.PlayNow, PlayAction.PlayNext, PlayAction.AddToEnd, PlayAction.ReplaceQueue];

	/// <summary>Display title for a library tab.</summary>
	public static string Title(this LibrarySegment s) => s == LibrarySegment.AlbumArtists ? "Album Artists" : s.ToString();

	/// <summary>Container object id for a library tab.</summary>
	public static string ObjectId(this LibrarySegment s) => s switch
	{
		LibrarySegment.Artists => "A:ARTIST",
		LibrarySegment.AlbumArtists => "A:ALBUMARTIST",
		LibrarySegment.Albums => "A:ALBUM",
		LibrarySegment.Tracks => "A:TRACKS",
		LibrarySegment.Genres => "A:GENRE",
		LibrarySegment.Composers => "A:COMPOSER",
		_ => "S:", // shares
	};

	/// <summary>Every segment but the flat Folders view sorts (and so can jump) by title.</summary>
	public static bool IsAlphabetical(this LibrarySegment s) => s != LibrarySegment.Folders;

	/// <summary>A station: playable but not queueable.</summary>
	public static bool IsStation(this BrowseItem item) => item.Playable && !item.Queueable;

	/// <summary>A shortcut entry: a container, not playable itself.</summary>
	public static bool IsShortcut(this BrowseItem item) => item.Kind == ItemKind.Folder && !item.Playable;

	/// <summary>The source shown while this item starts playing: stations play direct, everything else via the queue.</summary>
	public static SourceKind PlaceholderSource(this BrowseItem item)
		=> item.IsStation() ? SourceKind.Radio : SourceKind.Queue;

	/// <summary>Context-menu label per play action.</summary>
	public static string Label(this PlayAction action) => action switch
	{
		PlayAction.PlayNow => "Play Now",
		PlayAction.PlayNext => "Play Next",
		PlayAction.AddToEnd => "Add to End of Queue",
		_ => "Replace Queue", // PlayAction.ReplaceQueue
	};

	/// <summary>The root an object id belongs to: "SQ:" for saved queues, "A:" for the music library and shares,
	/// otherwise the id itself.</summary>
	public static string RootOf(string objectId) =>
		objectId.StartsWith("SQ:", StringComparison.Ordinal) ? "SQ:"
		: objectId.StartsWith("A:", StringComparison.Ordinal) || objectId.StartsWith("S:", StringComparison.Ordinal) ? "A:"
		: objectId;

	/// <summary>The jump bar's letters: "#" for titles that don't start with a letter, then A to Z.</summary>
	public static readonly string[] JumpLetters = ["#", .. Enumerable.Range('A', 26).Select(c => ((char)c).ToString())];
}
