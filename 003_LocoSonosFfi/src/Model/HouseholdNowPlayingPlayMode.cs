/*
 * Defines the Household, NowPlaying and PlayMode value records, and the converters that move them
 * and Group to and from a BigEndianStream. Each converter is one shared instance. Its Read,
 * AllocationSize and Write visit the record's fields in one fixed order and hand each field to the
 * converter for its type. Nested values, such as a household's groups or a group's play mode and
 * now-playing entry, are therefore handled by calling other INSTANCE objects. The records keep
 * readonly fields behind init properties and supply their own equality, hashing, printing, copying
 * and deconstruction. As a result, values compare by field content, except for fields that are
 * arrays.
 */
using System;
using System.Text;
using System.Collections.Generic;
using LocoSonos.Ffi;


namespace LocoSonos.Ffi.Model {
    /// <summary>
    /// Converts a Group as fifteen fields in a fixed order. Read, AllocationSize and Write must
    /// list the same fields in the same order, because the bytes carry no field names and one
    /// swapped or missing entry shifts every later read.
    /// </summary>
    internal class FfiConverterTypeGroup: FfiConverterRustBuffer<Group> {
        /// <summary>
        /// Single shared instance; the converter holds no state of its own, so one object can serve
        /// every call.
        /// </summary>
        public static FfiConverterTypeGroup INSTANCE = new FfiConverterTypeGroup();

        /// <summary>
        /// Builds the Group directly from the constructor arguments, and C# evaluates arguments
        /// left to right, so the stream is consumed exactly in the listed order. The list must also
        /// match the Group constructor's parameter order: adjacent fields of the same type, such as
        /// the leading strings or the UInt64 values, would be swapped silently rather than fail.
        /// </summary>
        public override Group Read(BigEndianStream stream) {
            return new Group(
                FfiConverterString.INSTANCE.Read(stream),
                FfiConverterString.INSTANCE.Read(stream),
                FfiConverterSequenceString.INSTANCE.Read(stream),
                FfiConverterString.INSTANCE.Read(stream),
                FfiConverterTypeTransportState.INSTANCE.Read(stream),
                FfiConverterTypePlayMode.INSTANCE.Read(stream),
                FfiConverterBoolean.INSTANCE.Read(stream),
                FfiConverterOptionalTypeNowPlaying.INSTANCE.Read(stream),
                FfiConverterUInt64.INSTANCE.Read(stream),
                FfiConverterUInt64.INSTANCE.Read(stream),
                FfiConverterUInt8.INSTANCE.Read(stream),
                FfiConverterBoolean.INSTANCE.Read(stream),
                FfiConverterOptionalUInt32.INSTANCE.Read(stream),
                FfiConverterUInt64.INSTANCE.Read(stream),
                FfiConverterTypeSourceKind.INSTANCE.Read(stream)
            );
        }

        /// <summary>
        /// Sums each field's encoded size using the same converters Write uses, in the same order.
        /// The total must agree with what Write emits, and it varies from group to group with the
        /// strings, the member id list and the optional entries.
        /// </summary>
        public override int AllocationSize(Group value) {
            return 
                FfiConverterString.INSTANCE.AllocationSize(value.Id) +
                FfiConverterString.INSTANCE.AllocationSize(value.CoordinatorId) +
                FfiConverterSequenceString.INSTANCE.AllocationSize(value.MemberIds) +
                FfiConverterString.INSTANCE.AllocationSize(value.DisplayName) +
                FfiConverterTypeTransportState.INSTANCE.AllocationSize(value.Transport) +
                FfiConverterTypePlayMode.INSTANCE.AllocationSize(value.PlayMode) +
                FfiConverterBoolean.INSTANCE.AllocationSize(value.Crossfade) +
                FfiConverterOptionalTypeNowPlaying.INSTANCE.AllocationSize(value.NowPlaying) +
                FfiConverterUInt64.INSTANCE.AllocationSize(value.PositionMs) +
                FfiConverterUInt64.INSTANCE.AllocationSize(value.PositionSampledAtMs) +
                FfiConverterUInt8.INSTANCE.AllocationSize(value.GroupVolume) +
                FfiConverterBoolean.INSTANCE.AllocationSize(value.GroupMuted) +
                FfiConverterOptionalUInt32.INSTANCE.AllocationSize(value.SleepTimerRemainingS) +
                FfiConverterUInt64.INSTANCE.AllocationSize(value.SleepTimerSampledAtMs) +
                FfiConverterTypeSourceKind.INSTANCE.AllocationSize(value.Source);
        }

        /// <summary>
        /// Writes fields in the order Read consumes them; any change here needs the matching change
        /// in Read, in AllocationSize and in whatever reads these bytes back.
        /// </summary>
        public override void Write(Group value, BigEndianStream stream) {
            FfiConverterString.INSTANCE.Write(value.Id, stream);
            FfiConverterString.INSTANCE.Write(value.CoordinatorId, stream);
            FfiConverterSequenceString.INSTANCE.Write(value.MemberIds, stream);
            FfiConverterString.INSTANCE.Write(value.DisplayName, stream);
            FfiConverterTypeTransportState.INSTANCE.Write(value.Transport, stream);
            FfiConverterTypePlayMode.INSTANCE.Write(value.PlayMode, stream);
            FfiConverterBoolean.INSTANCE.Write(value.Crossfade, stream);
            FfiConverterOptionalTypeNowPlaying.INSTANCE.Write(value.NowPlaying, stream);
            FfiConverterUInt64.INSTANCE.Write(value.PositionMs, stream);
            FfiConverterUInt64.INSTANCE.Write(value.PositionSampledAtMs, stream);
            FfiConverterUInt8.INSTANCE.Write(value.GroupVolume, stream);
            FfiConverterBoolean.INSTANCE.Write(value.GroupMuted, stream);
            FfiConverterOptionalUInt32.INSTANCE.Write(value.SleepTimerRemainingS, stream);
            FfiConverterUInt64.INSTANCE.Write(value.SleepTimerSampledAtMs, stream);
            FfiConverterTypeSourceKind.INSTANCE.Write(value.Source, stream);
        }
    }
    /// <summary>
    /// Immutable household snapshot holding an id, a generation, players, groups, a last-updated
    /// value in milliseconds and a stale flag. Every record member is declared explicitly. Adding a
    /// field therefore means updating the constructor, properties, PrintMembers, GetHashCode,
    /// Equals, the copy constructor, Deconstruct and the converter together.
    /// </summary>
    public record Household: IEquatable<Household>
    {
        readonly String id;
        readonly SonosGen generation;
        /// <summary>
        /// The array references are stored as given and never copied, so later changes to a
        /// caller's array show through Players and Groups.
        /// </summary>
        readonly Player[] players;
        readonly Group[] groups;
        readonly ulong lastUpdatedMs;
        readonly bool stale;
        /// <summary>
        /// Stores its arguments without checks; nullable annotations are not enforced at run time,
        /// so whatever is passed is kept.
        /// </summary>
        public Household(String Id, SonosGen Generation, Player[] Players, Group[] Groups, ulong LastUpdatedMs, bool Stale) {
            id = Id;
            generation = Generation;
            players = Players;
            groups = Groups;
            lastUpdatedMs = LastUpdatedMs;
            stale = Stale;
        }
        /// <summary>
        /// Equality and hashing include this type, so an instance of a derived record never equals
        /// a plain Household, even when all fields match.
        /// </summary>
        protected virtual System.Type EqualityContract => typeof(Household);
        /// <summary>
        /// The init accessors write the readonly backing fields, which is allowed only during
        /// construction, object initializers or with-expressions, so values cannot change
        /// afterwards.
        /// </summary>
        public String Id {
            get { return id; }
            init { id = value; }
        }
        public SonosGen Generation {
            get { return generation; }
            init { generation = value; }
        }
        public Player[] Players {
            get { return players; }
            init { players = value; }
        }
        public Group[] Groups {
            get { return groups; }
            init { groups = value; }
        }
        public ulong LastUpdatedMs {
            get { return lastUpdatedMs; }
            init { lastUpdatedMs = value; }
        }
        public bool Stale {
            get { return stale; }
            init { stale = value; }
        }
        
        /// <summary>
        /// Produces text like "Household { Id = ..., Generation = ..., ... }". The space before the
        /// closing brace is added only when PrintMembers reports that it wrote members, which it
        /// always does here.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Household");
            sb.Append(" { ");
            if (PrintMembers(sb)) {
                sb.Append(' ');
            }
            sb.Append('}');
            return sb.ToString();
        }

        /// <summary>
        /// Appends each field as "Name = value", separated by commas, and returns true to tell
        /// ToString that members were written. The arrays are appended as objects, so Players and
        /// Groups print their array type name rather than their elements.
        /// </summary>
        protected virtual bool PrintMembers(StringBuilder builder) {
            // Throws InsufficientExecutionStackException when too little stack remains, which
            // stops runaway recursion through nested members' ToString calls.
            System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();
            builder.Append("Id = ");
            builder.Append(Id);
            builder.Append(", Generation = ");
            builder.Append(Generation.ToString());
            builder.Append(", Players = ");
            builder.Append(Players);
            builder.Append(", Groups = ");
            builder.Append(Groups);
            builder.Append(", LastUpdatedMs = ");
            builder.Append(LastUpdatedMs.ToString());
            builder.Append(", Stale = ");
            builder.Append(Stale.ToString());
            return true;
        }
        /// <summary>
        /// Starts from the type's hash, then repeatedly multiplies the running value by -1521134295
        /// and adds the next field's hash, so field order affects the result. The default comparer
        /// hashes arrays by reference, so two households holding equal-content but separate arrays
        /// usually hash differently.
        /// </summary>
        public override int GetHashCode() {
            return (((((EqualityComparer<System.Type>.Default.GetHashCode(EqualityContract) * -1521134295 + EqualityComparer<String>.Default.GetHashCode(Id)) * -1521134295 + EqualityComparer<SonosGen>.Default.GetHashCode(Generation)) * -1521134295 + EqualityComparer<Player[]>.Default.GetHashCode(Players)) * -1521134295 + EqualityComparer<Group[]>.Default.GetHashCode(Groups)) * -1521134295 + EqualityComparer<ulong>.Default.GetHashCode(LastUpdatedMs)) * -1521134295 + EqualityComparer<bool>.Default.GetHashCode(Stale);
        }

        /// <summary>
        /// Returns true at once for the same reference and false for null or a different
        /// EqualityContract; otherwise it compares field by field, stopping at the first mismatch.
        /// Strings compare by value, but the Player and Group arrays compare by reference. Equality
        /// therefore holds only when both records point at the very same array objects.
        /// </summary>
        public virtual bool Equals(Household? other) {
            return this == (object?)other || (other is not null && this.EqualityContract == other.EqualityContract && EqualityComparer<String>.Default.Equals(this.Id, other.Id) && EqualityComparer<SonosGen>.Default.Equals(this.Generation, other.Generation) && EqualityComparer<Player[]>.Default.Equals(this.Players, other.Players) && EqualityComparer<Group[]>.Default.Equals(this.Groups, other.Groups) && EqualityComparer<ulong>.Default.Equals(this.LastUpdatedMs, other.LastUpdatedMs) && EqualityComparer<bool>.Default.Equals(this.Stale, other.Stale));
        }
        /// <summary>
        /// Copy constructor used by with-expressions. It copies each field, which for the arrays
        /// means the original and the copy share the same Player and Group arrays.
        /// </summary>
        protected Household(Household original) {
            id = original.id;
            generation = original.generation;
            players = original.players;
            groups = original.groups;
            lastUpdatedMs = original.lastUpdatedMs;
            stale = original.stale;
        }
        /// <summary>
        /// Supports var (id, gen, players, groups, updated, stale) = household; the outputs follow
        /// the constructor's parameter order.
        /// </summary>
        public void Deconstruct(out String Id, out SonosGen Generation, out Player[] Players, out Group[] Groups, out ulong LastUpdatedMs, out bool Stale) {
            Id = this.Id;
            Generation = this.Generation;
            Players = this.Players;
            Groups = this.Groups;
            LastUpdatedMs = this.LastUpdatedMs;
            Stale = this.Stale;
        }
    }
}
namespace LocoSonos.Ffi.Model {

    /// <summary>
    /// Encodes a Household as six fields: id, generation, players, groups, last-updated value and
    /// stale flag. The player and group arrays are handed to the sequence converters.
    /// </summary>
    internal class FfiConverterTypeHousehold: FfiConverterRustBuffer<Household> {
        public static FfiConverterTypeHousehold INSTANCE = new FfiConverterTypeHousehold();

        /// <summary>
        /// Arguments are evaluated left to right, so the id is read first and the stale flag last.
        /// The whole nested list of players and groups is read before the Household is constructed.
        /// </summary>
        public override Household Read(BigEndianStream stream) {
            return new Household(
                FfiConverterString.INSTANCE.Read(stream),
                FfiConverterTypeSonosGen.INSTANCE.Read(stream),
                FfiConverterSequenceTypePlayer.INSTANCE.Read(stream),
                FfiConverterSequenceTypeGroup.INSTANCE.Read(stream),
                FfiConverterUInt64.INSTANCE.Read(stream),
                FfiConverterBoolean.INSTANCE.Read(stream)
            );
        }

        /// <summary>
        /// Covers every nested player and group through the same sequence converters Write uses;
        /// the sum must agree with the bytes Write emits for this value.
        /// </summary>
        public override int AllocationSize(Household value) {
            return 
                FfiConverterString.INSTANCE.AllocationSize(value.Id) +
                FfiConverterTypeSonosGen.INSTANCE.AllocationSize(value.Generation) +
                FfiConverterSequenceTypePlayer.INSTANCE.AllocationSize(value.Players) +
                FfiConverterSequenceTypeGroup.INSTANCE.AllocationSize(value.Groups) +
                FfiConverterUInt64.INSTANCE.AllocationSize(value.LastUpdatedMs) +
                FfiConverterBoolean.INSTANCE.AllocationSize(value.Stale);
        }

        /// <summary>
        /// Mirrors Read field for field; keep Read, AllocationSize and Write in step when the field
        /// list changes.
        /// </summary>
        public override void Write(Household value, BigEndianStream stream) {
            FfiConverterString.INSTANCE.Write(value.Id, stream);
            FfiConverterTypeSonosGen.INSTANCE.Write(value.Generation, stream);
            FfiConverterSequenceTypePlayer.INSTANCE.Write(value.Players, stream);
            FfiConverterSequenceTypeGroup.INSTANCE.Write(value.Groups, stream);
            FfiConverterUInt64.INSTANCE.Write(value.LastUpdatedMs, stream);
            FfiConverterBoolean.INSTANCE.Write(value.Stale, stream);
        }
    }
    /// <summary>
    /// Immutable description of the current item. Title and Uri are declared non-nullable, while
    /// artist, album, station, duration, art key and queue position use nullable types and may be
    /// absent.
    /// </summary>
    public record NowPlaying: IEquatable<NowPlaying>
    {
        readonly String title;
        readonly String? artist;
        readonly String? album;
        readonly String? station;
        /// <summary>
        /// Null and zero are different values here and stay different under Equals and GetHashCode.
        /// </summary>
        readonly ulong? durationMs;
        readonly String? artKey;
        readonly String uri;
        readonly uint? queuePosition;
        /// <summary>
        /// Stores arguments as given; a null passed for Title or Uri is not rejected here, since
        /// nullable annotations are not enforced at run time.
        /// </summary>
        public NowPlaying(String Title, String? Artist, String? Album, String? Station, ulong? DurationMs, String? ArtKey, String Uri, uint? QueuePosition) {
            title = Title;
            artist = Artist;
            album = Album;
            station = Station;
            durationMs = DurationMs;
            artKey = ArtKey;
            uri = Uri;
            queuePosition = QueuePosition;
        }
        protected virtual System.Type EqualityContract => typeof(NowPlaying);
        public String Title {
            get { return title; }
            init { title = value; }
        }
        public String? Artist {
            get { return artist; }
            init { artist = value; }
        }
        public String? Album {
            get { return album; }
            init { album = value; }
        }
        public String? Station {
            get { return station; }
            init { station = value; }
        }
        public ulong? DurationMs {
            get { return durationMs; }
            init { durationMs = value; }
        }
        public String? ArtKey {
            get { return artKey; }
            init { artKey = value; }
        }
        public String Uri {
            get { return uri; }
            init { uri = value; }
        }
        public uint? QueuePosition {
            get { return queuePosition; }
            init { queuePosition = value; }
        }
        
        /// <summary>
        /// Produces "NowPlaying { Title = ..., Artist = ..., ... }", with the space before the
        /// brace added because PrintMembers returns true.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("NowPlaying");
            sb.Append(" { ");
            if (PrintMembers(sb)) {
                sb.Append(' ');
            }
            sb.Append('}');
            return sb.ToString();
        }

        /// <summary>
        /// A null optional string appends nothing, and a null DurationMs or QueuePosition prints
        /// nothing through Nullable ToString, so an absent value shows as its label followed
        /// directly by the next comma.
        /// </summary>
        protected virtual bool PrintMembers(StringBuilder builder) {
            System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();
            builder.Append("Title = ");
            builder.Append(Title);
            builder.Append(", Artist = ");
            builder.Append(Artist);
            builder.Append(", Album = ");
            builder.Append(Album);
            builder.Append(", Station = ");
            builder.Append(Station);
            builder.Append(", DurationMs = ");
            builder.Append(DurationMs.ToString());
            builder.Append(", ArtKey = ");
            builder.Append(ArtKey);
            builder.Append(", Uri = ");
            builder.Append(Uri);
            builder.Append(", QueuePosition = ");
            builder.Append(QueuePosition.ToString());
            return true;
        }
        /// <summary>
        /// Uses the same multiply-and-add scheme as Household over eight fields. All of them are
        /// strings or nullable numbers hashed by value, so records with equal field values give
        /// equal hashes.
        /// </summary>
        public override int GetHashCode() {
            return (((((((EqualityComparer<System.Type>.Default.GetHashCode(EqualityContract) * -1521134295 + EqualityComparer<String>.Default.GetHashCode(Title)) * -1521134295 + EqualityComparer<String?>.Default.GetHashCode(Artist)) * -1521134295 + EqualityComparer<String?>.Default.GetHashCode(Album)) * -1521134295 + EqualityComparer<String?>.Default.GetHashCode(Station)) * -1521134295 + EqualityComparer<ulong?>.Default.GetHashCode(DurationMs)) * -1521134295 + EqualityComparer<String?>.Default.GetHashCode(ArtKey)) * -1521134295 + EqualityComparer<String>.Default.GetHashCode(Uri)) * -1521134295 + EqualityComparer<uint?>.Default.GetHashCode(QueuePosition);
        }

        /// <summary>
        /// Every field here compares by value, so two NowPlaying instances read separately with the
        /// same content are equal, unlike Household with its arrays.
        /// </summary>
        public virtual bool Equals(NowPlaying? other) {
            return this == (object?)other || (other is not null && this.EqualityContract == other.EqualityContract && EqualityComparer<String>.Default.Equals(this.Title, other.Title) && EqualityComparer<String?>.Default.Equals(this.Artist, other.Artist) && EqualityComparer<String?>.Default.Equals(this.Album, other.Album) && EqualityComparer<String?>.Default.Equals(this.Station, other.Station) && EqualityComparer<ulong?>.Default.Equals(this.DurationMs, other.DurationMs) && EqualityComparer<String?>.Default.Equals(this.ArtKey, other.ArtKey) && EqualityComparer<String>.Default.Equals(this.Uri, other.Uri) && EqualityComparer<uint?>.Default.Equals(this.QueuePosition, other.QueuePosition));
        }
        /// <summary>
        /// Copy constructor for with-expressions; all fields are strings or nullable numbers, so
        /// the copy shares no mutable state with the original.
        /// </summary>
        protected NowPlaying(NowPlaying original) {
            title = original.title;
            artist = original.artist;
            album = original.album;
            station = original.station;
            durationMs = original.durationMs;
            artKey = original.artKey;
            uri = original.uri;
            queuePosition = original.queuePosition;
        }
        /// <summary>
        /// Outputs follow constructor order, so deconstruction and positional patterns list Title
        /// first and QueuePosition last.
        /// </summary>
        public void Deconstruct(out String Title, out String? Artist, out String? Album, out String? Station, out ulong? DurationMs, out String? ArtKey, out String Uri, out uint? QueuePosition) {
            Title = this.Title;
            Artist = this.Artist;
            Album = this.Album;
            Station = this.Station;
            DurationMs = this.DurationMs;
            ArtKey = this.ArtKey;
            Uri = this.Uri;
            QueuePosition = this.QueuePosition;
        }
    }
}
namespace LocoSonos.Ffi.Model {

    /// <summary>
    /// Encodes NowPlaying as eight fields, using optional converters for each nullable field and
    /// plain string converters for Title and Uri.
    /// </summary>
    internal class FfiConverterTypeNowPlaying: FfiConverterRustBuffer<NowPlaying> {
        public static FfiConverterTypeNowPlaying INSTANCE = new FfiConverterTypeNowPlaying();

        /// <summary>
        /// Reads title, artist, album, station, duration, art key, uri and queue position in that
        /// order, which must match both Write and the constructor's parameter order.
        /// </summary>
        public override NowPlaying Read(BigEndianStream stream) {
            return new NowPlaying(
                FfiConverterString.INSTANCE.Read(stream),
                FfiConverterOptionalString.INSTANCE.Read(stream),
                FfiConverterOptionalString.INSTANCE.Read(stream),
                FfiConverterOptionalString.INSTANCE.Read(stream),
                FfiConverterOptionalUInt64.INSTANCE.Read(stream),
                FfiConverterOptionalString.INSTANCE.Read(stream),
                FfiConverterString.INSTANCE.Read(stream),
                FfiConverterOptionalUInt32.INSTANCE.Read(stream)
            );
        }

        /// <summary>
        /// Sums per-field sizes in Write's order, using the same plain or optional converter for
        /// each field.
        /// </summary>
        public override int AllocationSize(NowPlaying value) {
            return 
                FfiConverterString.INSTANCE.AllocationSize(value.Title) +
                FfiConverterOptionalString.INSTANCE.AllocationSize(value.Artist) +
                FfiConverterOptionalString.INSTANCE.AllocationSize(value.Album) +
                FfiConverterOptionalString.INSTANCE.AllocationSize(value.Station) +
                FfiConverterOptionalUInt64.INSTANCE.AllocationSize(value.DurationMs) +
                FfiConverterOptionalString.INSTANCE.AllocationSize(value.ArtKey) +
                FfiConverterString.INSTANCE.AllocationSize(value.Uri) +
                FfiConverterOptionalUInt32.INSTANCE.AllocationSize(value.QueuePosition);
        }

        /// <summary>
        /// Writes in the same order Read uses; changing one field's converter here needs the same
        /// change in Read and AllocationSize.
        /// </summary>
        public override void Write(NowPlaying value, BigEndianStream stream) {
            FfiConverterString.INSTANCE.Write(value.Title, stream);
            FfiConverterOptionalString.INSTANCE.Write(value.Artist, stream);
            FfiConverterOptionalString.INSTANCE.Write(value.Album, stream);
            FfiConverterOptionalString.INSTANCE.Write(value.Station, stream);
            FfiConverterOptionalUInt64.INSTANCE.Write(value.DurationMs, stream);
            FfiConverterOptionalString.INSTANCE.Write(value.ArtKey, stream);
            FfiConverterString.INSTANCE.Write(value.Uri, stream);
            FfiConverterOptionalUInt32.INSTANCE.Write(value.QueuePosition, stream);
        }
    }
    /// <summary>
    /// Pairs a shuffle flag with a RepeatMode. Group carries one of these as its PlayMode field,
    /// which is why the Group converter calls the PlayMode converter below.
    /// </summary>
    public record PlayMode: IEquatable<PlayMode>
    {
        readonly bool shuffle;
        readonly RepeatMode repeat;
        public PlayMode(bool Shuffle, RepeatMode Repeat) {
            shuffle = Shuffle;
            repeat = Repeat;
        }
        /// <summary>
        /// Like Household, includes the runtime type in equality and hashing, so a derived record
        /// never equals a plain PlayMode.
        /// </summary>
        protected virtual System.Type EqualityContract => typeof(PlayMode);
        public bool Shuffle {
            get { return shuffle; }
            init { shuffle = value; }
        }
        public RepeatMode Repeat {
            get { return repeat; }
            init { repeat = value; }
        }
        
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("PlayMode");
            sb.Append(" { ");
            if (PrintMembers(sb)) {
                sb.Append(' ');
            }
            sb.Append('}');
            return sb.ToString();
        }

        /// <summary>
        /// Prints "Shuffle = True" or "Shuffle = False" from bool's text, then the repeat value
        /// through RepeatMode's own ToString.
        /// </summary>
        protected virtual bool PrintMembers(StringBuilder builder) {
            System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();
            builder.Append("Shuffle = ");
            builder.Append(Shuffle.ToString());
            builder.Append(", Repeat = ");
            builder.Append(Repeat.ToString());
            return true;
        }
        /// <summary>
        /// With two fields, the hash works out to (typeHash * -1521134295 + shuffleHash) *
        /// -1521134295 + repeatHash.
        /// </summary>
        public override int GetHashCode() {
            return (EqualityComparer<System.Type>.Default.GetHashCode(EqualityContract) * -1521134295 + EqualityComparer<bool>.Default.GetHashCode(Shuffle)) * -1521134295 + EqualityComparer<RepeatMode>.Default.GetHashCode(Repeat);
        }

        /// <summary>
        /// True for the same reference, otherwise only for the same runtime type with equal Shuffle
        /// and, under RepeatMode's default comparer, equal Repeat.
        /// </summary>
        public virtual bool Equals(PlayMode? other) {
            return this == (object?)other || (other is not null && this.EqualityContract == other.EqualityContract && EqualityComparer<bool>.Default.Equals(this.Shuffle, other.Shuffle) && EqualityComparer<RepeatMode>.Default.Equals(this.Repeat, other.Repeat));
        }
        /// <summary>
        /// Copy constructor for with-expressions; it copies both fields, so a with-expression
        /// changes only the properties it names.
        /// </summary>
        protected PlayMode(PlayMode original) {
            shuffle = original.shuffle;
            repeat = original.repeat;
        }
        /// <summary>
        /// Outputs Shuffle then Repeat, matching the constructor order.
        /// </summary>
        public void Deconstruct(out bool Shuffle, out RepeatMode Repeat) {
            Shuffle = this.Shuffle;
            Repeat = this.Repeat;
        }
    }
}
namespace LocoSonos.Ffi.Model {

    /// <summary>
    /// Encodes PlayMode as the shuffle flag followed by the repeat mode. The Group converter calls
    /// this for its PlayMode field, so changing this layout changes the group layout too.
    /// </summary>
    internal class FfiConverterTypePlayMode: FfiConverterRustBuffer<PlayMode> {
        public static FfiConverterTypePlayMode INSTANCE = new FfiConverterTypePlayMode();

        /// <summary>
        /// Shuffle is read before Repeat, as Write emits them; reversing only one side would
        /// misread both, since the bytes carry no field names.
        /// </summary>
        public override PlayMode Read(BigEndianStream stream) {
            return new PlayMode(
                FfiConverterBoolean.INSTANCE.Read(stream),
                FfiConverterTypeRepeatMode.INSTANCE.Read(stream)
            );
        }

        /// <summary>
        /// Size is the flag's size plus the repeat mode's size, from the same two converters Write
        /// uses.
        /// </summary>
        public override int AllocationSize(PlayMode value) {
            return 
                FfiConverterBoolean.INSTANCE.AllocationSize(value.Shuffle) +
                FfiConverterTypeRepeatMode.INSTANCE.AllocationSize(value.Repeat);
        }

        /// <summary>
        /// Write order must stay shuffle then repeat to match Read.
        /// </summary>
        public override void Write(PlayMode value, BigEndianStream stream) {
            FfiConverterBoolean.INSTANCE.Write(value.Shuffle, stream);
            FfiConverterTypeRepeatMode.INSTANCE.Write(value.Repeat, stream);
        }
    }
}
