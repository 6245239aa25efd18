/*
 * Defines the data records, status variants and error types exchanged with native code, along with
 * converters that turn each record or variant to and from a big-endian byte stream. Every
 * converter exposes a shared static INSTANCE and implements Read, Write and AllocationSize, and
 * all three walk the same fields in the same order. Records are encoded as their fields back to
 * back, with no tag or length of their own. Each CoreStatus and ItemKind value is encoded as a
 * 1-based int tag, followed by any fields of that variant.
 */
namespace LocoSonos.Ffi.Model;

/// <summary>
/// The three arrays are encoded one after another, each as a sequence of BrowseItem through the
/// sequence converter.
/// </summary>
public record SearchResults(
    BrowseItem[] Artists, 
    BrowseItem[] Albums, 
    BrowseItem[] Tracks
);


/// <summary>
/// Artists, Albums and Tracks appear in this order in Read, Write and AllocationSize. Reordering
/// them in one method only would make Read place each array in the wrong property.
/// </summary>
class FfiConverterTypeSearchResults: FfiConverterRustBuffer<SearchResults> {
    public static FfiConverterTypeSearchResults INSTANCE = new FfiConverterTypeSearchResults();

    /// <summary>
    /// The constructor arguments are evaluated left to right, so the first sequence read from the
    /// stream becomes Artists and the last becomes Tracks.
    /// </summary>
    public override SearchResults Read(BigEndianStream stream) {
        return new SearchResults(
            FfiConverterSequenceTypeBrowseItem.INSTANCE.Read(stream),
            FfiConverterSequenceTypeBrowseItem.INSTANCE.Read(stream),
            FfiConverterSequenceTypeBrowseItem.INSTANCE.Read(stream)
        );
    }

    /// <summary>
    /// The result is the sum of the three sequence sizes, which matches exactly what Write emits
    /// for the same value.
    /// </summary>
    public override int AllocationSize(SearchResults value) {
        return 
            FfiConverterSequenceTypeBrowseItem.INSTANCE.AllocationSize(value.Artists) +
            FfiConverterSequenceTypeBrowseItem.INSTANCE.AllocationSize(value.Albums) +
            FfiConverterSequenceTypeBrowseItem.INSTANCE.AllocationSize(value.Tracks);
    }

    public override void Write(SearchResults value, BigEndianStream stream) {
                FfiConverterSequenceTypeBrowseItem.INSTANCE.Write(value.Artists, stream);
                FfiConverterSequenceTypeBrowseItem.INSTANCE.Write(value.Albums, stream);
                FfiConverterSequenceTypeBrowseItem.INSTANCE.Write(value.Tracks, stream);
    }
}



/// <summary>
/// Both times are kept as the strings received, and the UTC offset is a whole number of minutes.
/// </summary>
public record SpeakerClock(
    string LocalTime, 
    string UtcTime, 
    int UtcOffsetMinutes
);


class FfiConverterTypeSpeakerClock: FfiConverterRustBuffer<SpeakerClock> {
    public static FfiConverterTypeSpeakerClock INSTANCE = new FfiConverterTypeSpeakerClock();

    /// <summary>
    /// The fields are read as two strings and then one int, in the same order that Write emits
    /// them.
    /// </summary>
    public override SpeakerClock Read(BigEndianStream stream) {
        return new SpeakerClock(
            FfiConverterString.INSTANCE.Read(stream),
            FfiConverterString.INSTANCE.Read(stream),
            FfiConverterInt32.INSTANCE.Read(stream)
        );
    }

    public override int AllocationSize(SpeakerClock value) {
        return 
            FfiConverterString.INSTANCE.AllocationSize(value.LocalTime) +
            FfiConverterString.INSTANCE.AllocationSize(value.UtcTime) +
            FfiConverterInt32.INSTANCE.AllocationSize(value.UtcOffsetMinutes);
    }

    public override void Write(SpeakerClock value, BigEndianStream stream) {
                FfiConverterString.INSTANCE.Write(value.LocalTime, stream);
                FfiConverterString.INSTANCE.Write(value.UtcTime, stream);
                FfiConverterInt32.INSTANCE.Write(value.UtcOffsetMinutes, stream);
    }
}





/// <summary>
/// Status values are nested records deriving from CoreStatus. Only NetworkError carries data: a
/// message and a flag for whether local network access was denied.
/// </summary>
public record CoreStatus {
    public record Discovering(): CoreStatus;
    public record Ready(): CoreStatus;
    public record PollingFallback(): CoreStatus;
    public record NoSpeakers(): CoreStatus;
    public record NetworkError(
        string Message, 
        bool LocalNetworkDenied
    ): CoreStatus;
}


class FfiConverterTypeCoreStatus : FfiConverterRustBuffer<CoreStatus>
{
    /// <summary>
    /// The field is typed as the base converter, so callers see only the members declared on
    /// FfiConverterRustBuffer.
    /// </summary>
    public static FfiConverterRustBuffer<CoreStatus> INSTANCE = new FfiConverterTypeCoreStatus();

    public override CoreStatus Read(BigEndianStream stream)
    {
        // The tag comes first and selects which variant, and therefore which fields, follow in the
        // stream.
        var value = stream.ReadInt();
        switch (value)
        {
            
            case 1: return new CoreStatus.Discovering();
            
            case 2: return new CoreStatus.Ready();
            
            case 3: return new CoreStatus.PollingFallback();
            
            case 4: return new CoreStatus.NoSpeakers();
            
            // The message string must be read before the flag because Write emits them in that
            // order.
            case 5: return new CoreStatus.NetworkError(FfiConverterString.INSTANCE.Read(stream),
                FfiConverterBoolean.INSTANCE.Read(stream)
                );
            
            // Any tag outside 1 to 5, such as 0 or 6, cannot be decoded and raises
            // InternalException.
            default:
                throw new InternalException(string.Format("invalid enum value '{0}' in FfiConverterTypeCoreStatus.Read()", value));
        }
    }

    public override int AllocationSize(CoreStatus value)
    {
        // A variant with no fields costs only the 4 counted for its tag.
        switch(value) {
            case CoreStatus.Discovering: {
                return 4;
            }
            
            case CoreStatus.Ready: {
                return 4;
            }
            
            case CoreStatus.PollingFallback: {
                return 4;
            }
            
            case CoreStatus.NoSpeakers: {
                return 4;
            }
            
            // For example, a NetworkError totals 4 for the tag plus the string's size plus the
            // bool's size, which mirrors case 5 of Write.
            case CoreStatus.NetworkError (var message, var localNetworkDenied): {
                return 
                    4
                    + FfiConverterString.INSTANCE.AllocationSize(message)
                    + FfiConverterBoolean.INSTANCE.AllocationSize(localNetworkDenied);
            }
            
            
            // This case is reached by null, which matches no type pattern, and by a plain
            // CoreStatus instance that is none of the five variants.
            default:
                throw new InternalException(string.Format("invalid enum value '{0}' in FfiConverterTypeCoreStatus.AllocationSize()", value));
        }
    }

    public override void Write(CoreStatus value, BigEndianStream stream)
    {
        // The tags written here must stay equal to the ones Read switches on, or decoding will
        // produce a different variant.
        switch (value)
            {
                case CoreStatus.Discovering : {
                    stream.WriteInt(1);
                    break;
                }

                
                case CoreStatus.Ready : {
                    stream.WriteInt(2);
                    break;
                }

                
                case CoreStatus.PollingFallback : {
                    stream.WriteInt(3);
                    break;
                }

                
                case CoreStatus.NoSpeakers : {
                    stream.WriteInt(4);
                    break;
                }

                
                // The tag 5 is written, then the message, then the flag. This is the exact
                // sequence that Read consumes for that tag.
                case CoreStatus.NetworkError (var message, var localNetworkDenied) : {
                    stream.WriteInt(5);
                    FfiConverterString.INSTANCE.Write(message, stream);
                    FfiConverterBoolean.INSTANCE.Write(localNetworkDenied, stream);
                    break;
                }

                
                default:
                    throw new InternalException(string.Format("invalid enum value '{0}' in FfiConverterTypeCoreStatus.Write()", value));
            };
    }
}



/// <summary>
/// Maps the ten ItemKind members to the tags 1 through 10, with no payload for any of them.
/// </summary>
class FfiConverterTypeItemKind : FfiConverterRustBuffer<ItemKind>
{
    public static FfiConverterTypeItemKind INSTANCE = new FfiConverterTypeItemKind();

    /// <summary>
    /// For example, a stream tag of 6 yields ItemKind.Track, while a tag of 0 or 11 throws.
    /// </summary>
    public override ItemKind Read(BigEndianStream stream)
    {
        var value = stream.ReadInt();
        switch (value)
        {
            
            case 1: return ItemKind.Favourite;
            
            case 2: return ItemKind.Playlist;
            
            case 3: return ItemKind.Radio;
            
            case 4: return ItemKind.Artist;
            
            case 5: return ItemKind.Album;
            
            case 6: return ItemKind.Track;
            
            case 7: return ItemKind.Genre;
            
            case 8: return ItemKind.Composer;
            
            case 9: return ItemKind.Folder;
            
            case 10: return ItemKind.Other;
            
            default:
                throw new InternalException(string.Format("invalid enum value '{0}' in FfiConverterTypeItemKind.Read()", value));
        }
    }

    /// <summary>
    /// Every member is encoded as a lone int tag, so the size is 4 whatever the value.
    /// </summary>
    public override int AllocationSize(ItemKind value)
    {
        return 4;
    }

    public override void Write(ItemKind value, BigEndianStream stream)
    {
        // The default case catches an ItemKind that holds none of the named members, for example
        // one produced by casting an arbitrary int.
        switch (value)
            {
                
                case ItemKind.Favourite:
                        stream.WriteInt(1);
                        break;

                
                case ItemKind.Playlist:
                        stream.WriteInt(2);
                        break;

                
                case ItemKind.Radio:
                        stream.WriteInt(3);
                        break;

                
                case ItemKind.Artist:
                        stream.WriteInt(4);
                        break;

                
                case ItemKind.Album:
                        stream.WriteInt(5);
                        break;

                
                case ItemKind.Track:
                        stream.WriteInt(6);
                        break;

                
                case ItemKind.Genre:
                        stream.WriteInt(7);
                        break;

                
                case ItemKind.Composer:
                        stream.WriteInt(8);
                        break;

                
                case ItemKind.Folder:
                        stream.WriteInt(9);
                        break;

                
                case ItemKind.Other:
                        stream.WriteInt(10);
                        break;

                
                default:
                        throw new InternalException(string.Format("invalid enum value '{0}' in FfiConverterTypeItemKind.Write()", value));
            };
    }
}




/// <summary>
/// The constructors are private, so only the classes nested inside LocoException can derive from
/// it.
/// </summary>
public class LocoException: UniffiException {
    private LocoException() : base() { }
    private LocoException(string Message) : base(Message) { }
    
    /// <summary>
    /// Carries no data and passes no message to the base.
    /// </summary>
    public class Timeout : LocoException {
        public Timeout()
        : base() { }
        
    }
    
    public class Unreachable : LocoException {
        public string playerId;
        
        public Unreachable(string playerId)
        : base($"@playerId={ playerId }") {
            this.playerId = playerId;
        }
        
    }
    
    public class UpnpFault : LocoException {
        public int code;
        
        public string description;
        
        public UpnpFault(int code, string description)
        : base($"@code={ code }, @description={ description }") {
            this.code = code;
            
            this.description = description;
        }
        
    }
    
    /// <summary>
    /// Like Timeout, this variant has no fields and uses the parameterless base constructor.
    /// </summary>
    public class NotCoordinator : LocoException {
        public NotCoordinator()
        : base() { }
        
    }
    
    public class Unsupported : LocoException {
        public string feature;
        
        public Unsupported(string feature)
        : base($"@feature={ feature }") {
            this.feature = feature;
        }
        
    }
    
    public class Parse : LocoException {
        public string context;
        
        public Parse(string context)
        : base($"@context={ context }") {
            this.context = context;
        }
        
    }
    
    public class Io : LocoException {
        public string message;
        
        public Io(string message)
        : base($"@message={ message }") {
            this.message = message;
        }
        
    }
    
    public class NotFound : LocoException {
        public string id;
        
        public NotFound(string id)
        : base($"@id={ id }") {
            this.id = id;
        }
        
    }
    
    public class NotPlayable : LocoException {
        public string message;
        
        public NotPlayable(string message)
        : base($"@message={ message }") {
            this.message = message;
        }
        
    }
    
}
