/*
 * Defines four immutable value records (Player, PlayerCaps, QueueItem and QueuePage), each paired
 * with a converter that reads and writes it field by field on a BigEndianStream. The records nest:
 * a Player carries a PlayerCaps, and a QueuePage carries an array of QueueItem. Each outer
 * converter therefore calls the inner converter (FfiConverterTypePlayerCaps,
 * FfiConverterSequenceTypeQueueItem) at the matching position. In every converter, Read,
 * AllocationSize and Write walk the fields in one fixed order, and that order is the wire layout.
 * The records provide value equality, hashing, text form, copying and deconstruction over those
 * same fields.
 */
namespace LocoSonos.Ffi.Model {
    /// <summary>
    /// Immutable value type for one player; its twelve fields are set only through the constructor,
    /// an init accessor or the copy constructor, and equality compares all twelve.
    /// </summary>
    public record Player:
        System.IEquatable<Player>
    {
        /// <summary>
        /// Backing fields for the public properties; nothing in this type writes them after
        /// construction or initialization.
        /// </summary>
        string id;
        string roomName;
        string modelName;
        string modelNumber;
        string ip;
        string softwareVersion;
        /// <summary>
        /// Icon is the only nullable string here; a null icon compares equal only to another null
        /// and hashes as 0.
        /// </summary>
        string? icon;
        bool isVisible;
        /// <summary>
        /// Capabilities is a nested record, so Player equality and hashing go through PlayerCaps'
        /// value-based Equals and GetHashCode, not reference identity.
        /// </summary>
        PlayerCaps capabilities;
        /// <summary>
        /// As a byte, Volume is limited to 0 to 255 by its type alone, and it travels as one
        /// unsigned 8-bit value through FfiConverterUInt8.
        /// </summary>
        byte volume;
        bool muted;
        bool online;
        /// <summary>
        /// Stores the arguments as given; non-nullable strings are not checked, so a null passed
        /// here is kept, hashes as 0 and prints as nothing.
        /// </summary>
        public Player(string Id, string RoomName, string ModelName, string ModelNumber, string Ip, string SoftwareVersion, string? Icon, bool IsVisible, PlayerCaps Capabilities, byte Volume, bool Muted, bool Online) {
            this.id = Id;
            this.roomName = RoomName;
            this.modelName = ModelName;
            this.modelNumber = ModelNumber;
            this.ip = Ip;
            this.softwareVersion = SoftwareVersion;
            this.icon = Icon;
            this.isVisible = IsVisible;
            this.capabilities = Capabilities;
            this.volume = Volume;
            this.muted = Muted;
            this.online = Online;
        }
        /// <summary>
        /// Equality requires both sides to report the same type here, so a Player never equals an
        /// instance of a derived record, even when all fields match.
        /// </summary>
        virtual protected System.Type EqualityContract => typeof(Player);
        /// <summary>
        /// Init-only accessors let object initializers and with expressions replace a field, while
        /// the instance stays unchangeable afterwards.
        /// </summary>
        public string Id { get => this.id; init => this.id = value; }
        public string RoomName { get => this.roomName; init => this.roomName = value; }
        public string ModelName { get => this.modelName; init => this.modelName = value; }
        public string ModelNumber { get => this.modelNumber; init => this.modelNumber = value; }
        public string Ip { get => this.ip; init => this.ip = value; }
        public string SoftwareVersion { get => this.softwareVersion; init => this.softwareVersion = value; }
        public string? Icon { get => this.icon; init => this.icon = value; }
        public bool IsVisible { get => this.isVisible; init => this.isVisible = value; }
        public PlayerCaps Capabilities { get => this.capabilities; init => this.capabilities = value; }
        public byte Volume { get => this.volume; init => this.volume = value; }
        public bool Muted { get => this.muted; init => this.muted = value; }
        public bool Online { get => this.online; init => this.online = value; }
        /// <summary>
        /// Produces one line of text, such as "Player { Id = ..., Capabilities = PlayerCaps {
        /// LineIn = True, ... }, Volume = 30, Muted = False, Online = True }", with the nested
        /// record rendered by its own ToString.
        /// </summary>
        public override string ToString() {
            var sb = new System.Text.StringBuilder("Player");
            sb.Append(" { ");
            // PrintMembers here returns true, so a space is placed before the closing brace.
            if (PrintMembers(sb)) sb.Append(' ');
            sb.Append('}');
            return sb.ToString();
        }
        /// <summary>
        /// Appends each property in declaration order as "Name = value", separated by ", "; a null
        /// Icon appends nothing, which leaves "Icon = , IsVisible = ...".
        /// </summary>
        virtual protected bool PrintMembers(System.Text.StringBuilder builder) {
            // Throws InsufficientExecutionStackException rather than overflowing the stack when it
            // is nearly exhausted, which matters because appending Capabilities recurses into
            // another record's ToString.
            System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();
            builder.Append("Id = ");
            builder.Append(Id);
            builder.Append(", RoomName = ");
            builder.Append(RoomName);
            builder.Append(", ModelName = ");
            builder.Append(ModelName);
            builder.Append(", ModelNumber = ");
            builder.Append(ModelNumber);
            builder.Append(", Ip = ");
            builder.Append(Ip);
            builder.Append(", SoftwareVersion = ");
            builder.Append(SoftwareVersion);
            builder.Append(", Icon = ");
            builder.Append(Icon);
            builder.Append(", IsVisible = ");
            builder.Append(IsVisible);
            builder.Append(", Capabilities = ");
            builder.Append(Capabilities);
            builder.Append(", Volume = ");
            builder.Append(Volume);
            builder.Append(", Muted = ");
            builder.Append(Muted);
            builder.Append(", Online = ");
            builder.Append(Online);
            return true;
        }
        /// <summary>
        /// Folds the type hash and every field hash into one int: start from the EqualityContract
        /// hash, then for each field in declaration order multiply the running value by -1521134295
        /// and add that field's hash.
        /// </summary>
        public override int GetHashCode() {
            // Null strings hash as 0 through EqualityComparer<string>.Default, and bools hash as 1
            // for true and 0 for false; fields that are equal under Equals therefore give equal
            // hashes.
            return (((((((((((EqualityContract.GetHashCode() * -1521134295 + System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(this.id)) * -1521134295 + System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(this.roomName)) * -1521134295 + System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(this.modelName)) * -1521134295 + System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(this.modelNumber)) * -1521134295 + System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(this.ip)) * -1521134295 + System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(this.softwareVersion)) * -1521134295 + System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(this.icon)) * -1521134295 + System.Collections.Generic.EqualityComparer<bool>.Default.GetHashCode(this.isVisible)) * -1521134295 + System.Collections.Generic.EqualityComparer<PlayerCaps>.Default.GetHashCode(this.capabilities)) * -1521134295 + System.Collections.Generic.EqualityComparer<byte>.Default.GetHashCode(this.volume)) * -1521134295 + System.Collections.Generic.EqualityComparer<bool>.Default.GetHashCode(this.muted)) * -1521134295 + System.Collections.Generic.EqualityComparer<bool>.Default.GetHashCode(this.online);
        }
        /// <summary>
        /// Returns true at once for the same reference and false for null or a different runtime
        /// type; otherwise it compares the twelve fields with default comparers and stops at the
        /// first mismatch.
        /// </summary>
        virtual public bool Equals(Player? other) {
            return (object)this == other || (
                (object?)other != null
                && EqualityContract == other.EqualityContract
                && System.Collections.Generic.EqualityComparer<string>.Default.Equals(this.id, other.id)
                && System.Collections.Generic.EqualityComparer<string>.Default.Equals(this.roomName, other.roomName)
                && System.Collections.Generic.EqualityComparer<string>.Default.Equals(this.modelName, other.modelName)
                && System.Collections.Generic.EqualityComparer<string>.Default.Equals(this.modelNumber, other.modelNumber)
                && System.Collections.Generic.EqualityComparer<string>.Default.Equals(this.ip, other.ip)
                && System.Collections.Generic.EqualityComparer<string>.Default.Equals(this.softwareVersion, other.softwareVersion)
                && System.Collections.Generic.EqualityComparer<string>.Default.Equals(this.icon, other.icon)
                && System.Collections.Generic.EqualityComparer<bool>.Default.Equals(this.isVisible, other.isVisible)
                && System.Collections.Generic.EqualityComparer<PlayerCaps>.Default.Equals(this.capabilities, other.capabilities)
                && System.Collections.Generic.EqualityComparer<byte>.Default.Equals(this.volume, other.volume)
                && System.Collections.Generic.EqualityComparer<bool>.Default.Equals(this.muted, other.muted)
                && System.Collections.Generic.EqualityComparer<bool>.Default.Equals(this.online, other.online));
        }

        /// <summary>
        /// Copy constructor used when a with expression clones this record; it copies each field as
        /// it is, so the clone shares the same string and PlayerCaps references, neither of which
        /// can change after construction.
        /// </summary>
        protected Player(Player original)
        {
            this.id = original.id;
            this.roomName = original.roomName;
            this.modelName = original.modelName;
            this.modelNumber = original.modelNumber;
            this.ip = original.ip;
            this.softwareVersion = original.softwareVersion;
            this.icon = original.icon;
            this.isVisible = original.isVisible;
            this.capabilities = original.capabilities;
            this.volume = original.volume;
            this.muted = original.muted;
            this.online = original.online;
        }

        /// <summary>
        /// Supports positional patterns and tuple-style assignment such as var (id, room, _, _, _,
        /// _, _, _, caps, volume, muted, online) = player; the out parameters follow constructor
        /// order.
        /// </summary>
        public void Deconstruct(out string Id, out string RoomName, out string ModelName, out string ModelNumber, out string Ip, out string SoftwareVersion, out string? Icon, out bool IsVisible, out PlayerCaps Capabilities, out byte Volume, out bool Muted, out bool Online)
        {
            Id = this.Id;
            RoomName = this.RoomName;
            ModelName = this.ModelName;
            ModelNumber = this.ModelNumber;
            Ip = this.Ip;
            SoftwareVersion = this.SoftwareVersion;
            Icon = this.Icon;
            IsVisible = this.IsVisible;
            Capabilities = this.Capabilities;
            Volume = this.Volume;
            Muted = this.Muted;
            Online = this.Online;
        }
    }
}
namespace LocoSonos.Ffi.Model
{ 
    /// <summary>
    /// Serializes Player by handing each field to the converter for its type; the field order in
    /// Read, AllocationSize and Write is the wire layout and must stay the same in all three.
    /// </summary>
    class FfiConverterTypePlayer: FfiConverterRustBuffer<Player> {
        /// <summary>
        /// Shared instance that the other converters and callers use instead of creating their own.
        /// </summary>
        public static FfiConverterTypePlayer INSTANCE = new FfiConverterTypePlayer();

        /// <summary>
        /// Consumes twelve values from the stream in a fixed order; C# evaluates constructor
        /// arguments left to right, so the first string read becomes Id, the second RoomName, and
        /// so on through Online.
        /// </summary>
        public override Player Read(BigEndianStream stream) {
            // Moving or inserting one argument shifts every later field; for example, swapping the
            // last two boolean reads would decode Muted as Online.
            return new Player(
                FfiConverterString.INSTANCE.Read(stream),
                FfiConverterString.INSTANCE.Read(stream),
                FfiConverterString.INSTANCE.Read(stream),
                FfiConverterString.INSTANCE.Read(stream),
                FfiConverterString.INSTANCE.Read(stream),
                FfiConverterString.INSTANCE.Read(stream),
                FfiConverterOptionalString.INSTANCE.Read(stream),
                FfiConverterBoolean.INSTANCE.Read(stream),
                FfiConverterTypePlayerCaps.INSTANCE.Read(stream),
                FfiConverterUInt8.INSTANCE.Read(stream),
                FfiConverterBoolean.INSTANCE.Read(stream),
                FfiConverterBoolean.INSTANCE.Read(stream)
                );
        }

        /// <summary>
        /// Returns the number of bytes Write will produce for this value as the sum of each field
        /// converter's size; it must list the same fields as Write, or the size and the written
        /// bytes disagree.
        /// </summary>
        public override int AllocationSize(Player value) {
            return (
                FfiConverterString.INSTANCE.AllocationSize(value.Id)
                + FfiConverterString.INSTANCE.AllocationSize(value.RoomName)
                + FfiConverterString.INSTANCE.AllocationSize(value.ModelName)
                + FfiConverterString.INSTANCE.AllocationSize(value.ModelNumber)
                + FfiConverterString.INSTANCE.AllocationSize(value.Ip)
                + FfiConverterString.INSTANCE.AllocationSize(value.SoftwareVersion)
                + FfiConverterOptionalString.INSTANCE.AllocationSize(value.Icon)
                + FfiConverterBoolean.INSTANCE.AllocationSize(value.IsVisible)
                + FfiConverterTypePlayerCaps.INSTANCE.AllocationSize(value.Capabilities)
                + FfiConverterUInt8.INSTANCE.AllocationSize(value.Volume)
                + FfiConverterBoolean.INSTANCE.AllocationSize(value.Muted)
                + FfiConverterBoolean.INSTANCE.AllocationSize(value.Online)
            );
        }

        /// <summary>
        /// Emits the fields in exactly the order Read consumes them; Icon goes through the
        /// optional-string converter so that null can be written.
        /// </summary>
        public override void Write(Player value, BigEndianStream stream) {
                FfiConverterString.INSTANCE.Write(value.Id, stream);
                FfiConverterString.INSTANCE.Write(value.RoomName, stream);
                FfiConverterString.INSTANCE.Write(value.ModelName, stream);
                FfiConverterString.INSTANCE.Write(value.ModelNumber, stream);
                FfiConverterString.INSTANCE.Write(value.Ip, stream);
                FfiConverterString.INSTANCE.Write(value.SoftwareVersion, stream);
                FfiConverterOptionalString.INSTANCE.Write(value.Icon, stream);
                FfiConverterBoolean.INSTANCE.Write(value.IsVisible, stream);
                // Capabilities is written inline at this position through
                // FfiConverterTypePlayerCaps, between IsVisible and Volume.
                FfiConverterTypePlayerCaps.INSTANCE.Write(value.Capabilities, stream);
                FfiConverterUInt8.INSTANCE.Write(value.Volume, stream);
                FfiConverterBoolean.INSTANCE.Write(value.Muted, stream);
                FfiConverterBoolean.INSTANCE.Write(value.Online, stream);
        }
    }
}
namespace LocoSonos.Ffi.Model {
    /// <summary>
    /// Four independent boolean flags; equality, hashing and the text form all cover all four.
    /// </summary>
    public record PlayerCaps:
        System.IEquatable<PlayerCaps>
    {
        bool lineIn;
        bool tvInput;
        bool fixedVolume;
        bool isPortable;
        /// <summary>
        /// Stores the four flags as given; four booleans allow sixteen distinct values.
        /// </summary>
        public PlayerCaps(bool LineIn, bool TvInput, bool FixedVolume, bool IsPortable) {
            this.lineIn = LineIn;
            this.tvInput = TvInput;
            this.fixedVolume = FixedVolume;
            this.isPortable = IsPortable;
        }
        virtual protected System.Type EqualityContract => typeof(PlayerCaps);
        public bool LineIn { get => this.lineIn; init => this.lineIn = value; }
        public bool TvInput { get => this.tvInput; init => this.tvInput = value; }
        public bool FixedVolume { get => this.fixedVolume; init => this.fixedVolume = value; }
        public bool IsPortable { get => this.isPortable; init => this.isPortable = value; }
        /// <summary>
        /// With LineIn true and the others false this yields "PlayerCaps { LineIn = True, TvInput =
        /// False, FixedVolume = False, IsPortable = False }", because bool formats as True or
        /// False.
        /// </summary>
        public override string ToString() {
            var sb = new System.Text.StringBuilder("PlayerCaps");
            sb.Append(" { ");
            if (PrintMembers(sb)) sb.Append(' ');
            sb.Append('}');
            return sb.ToString();
        }
        virtual protected bool PrintMembers(System.Text.StringBuilder builder) {
            System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();
            builder.Append("LineIn = ");
            builder.Append(LineIn);
            builder.Append(", TvInput = ");
            builder.Append(TvInput);
            builder.Append(", FixedVolume = ");
            builder.Append(FixedVolume);
            builder.Append(", IsPortable = ");
            builder.Append(IsPortable);
            return true;
        }
        public override int GetHashCode() {
            // With m = -1521134295 and t the type hash, h = (((t*m + LineIn)*m + TvInput)*m +
            // FixedVolume)*m + IsPortable, with each flag as 1 or 0; LineIn alone therefore adds m
            // cubed, while IsPortable alone adds 1.
            return (((EqualityContract.GetHashCode() * -1521134295 + System.Collections.Generic.EqualityComparer<bool>.Default.GetHashCode(this.lineIn)) * -1521134295 + System.Collections.Generic.EqualityComparer<bool>.Default.GetHashCode(this.tvInput)) * -1521134295 + System.Collections.Generic.EqualityComparer<bool>.Default.GetHashCode(this.fixedVolume)) * -1521134295 + System.Collections.Generic.EqualityComparer<bool>.Default.GetHashCode(this.isPortable);
        }
        /// <summary>
        /// Same shape as Player.Equals: a reference check, a null and type check, then the four
        /// flags in order.
        /// </summary>
        virtual public bool Equals(PlayerCaps? other) {
            return (object)this == other || (
                (object?)other != null
                && EqualityContract == other.EqualityContract
                && System.Collections.Generic.EqualityComparer<bool>.Default.Equals(this.lineIn, other.lineIn)
                && System.Collections.Generic.EqualityComparer<bool>.Default.Equals(this.tvInput, other.tvInput)
                && System.Collections.Generic.EqualityComparer<bool>.Default.Equals(this.fixedVolume, other.fixedVolume)
                && System.Collections.Generic.EqualityComparer<bool>.Default.Equals(this.isPortable, other.isPortable));
        }

        /// <summary>
        /// Copies all four flags for with expressions; for example, caps with { IsPortable = true }
        /// keeps the other three unchanged.
        /// </summary>
        protected PlayerCaps(PlayerCaps original)
        {
            this.lineIn = original.lineIn;
            this.tvInput = original.tvInput;
            this.fixedVolume = original.fixedVolume;
            this.isPortable = original.isPortable;
        }

        /// <summary>
        /// Deconstructs in constructor order, so var (lineIn, tv, fixedVol, portable) = caps fills
        /// the variables by position.
        /// </summary>
        public void Deconstruct(out bool LineIn, out bool TvInput, out bool FixedVolume, out bool IsPortable)
        {
            LineIn = this.LineIn;
            TvInput = this.TvInput;
            FixedVolume = this.FixedVolume;
            IsPortable = this.IsPortable;
        }
    }
}
namespace LocoSonos.Ffi.Model
{ 
    /// <summary>
    /// Encodes PlayerCaps as four booleans in declaration order; Read, AllocationSize and Write
    /// must keep that same order.
    /// </summary>
    class FfiConverterTypePlayerCaps: FfiConverterRustBuffer<PlayerCaps> {
        public static FfiConverterTypePlayerCaps INSTANCE = new FfiConverterTypePlayerCaps();

        /// <summary>
        /// Reads LineIn, TvInput, FixedVolume and IsPortable in that order; left-to-right argument
        /// evaluation ties each read to its parameter.
        /// </summary>
        public override PlayerCaps Read(BigEndianStream stream) {
            return new PlayerCaps(
                FfiConverterBoolean.INSTANCE.Read(stream),
                FfiConverterBoolean.INSTANCE.Read(stream),
                FfiConverterBoolean.INSTANCE.Read(stream),
                FfiConverterBoolean.INSTANCE.Read(stream)
                );
        }

        /// <summary>
        /// The size is the sum of the four boolean converter sizes, taken in the same order as
        /// Write.
        /// </summary>
        public override int AllocationSize(PlayerCaps value) {
            return (
                FfiConverterBoolean.INSTANCE.AllocationSize(value.LineIn)
                + FfiConverterBoolean.INSTANCE.AllocationSize(value.TvInput)
                + FfiConverterBoolean.INSTANCE.AllocationSize(value.FixedVolume)
                + FfiConverterBoolean.INSTANCE.AllocationSize(value.IsPortable)
            );
        }

        /// <summary>
        /// Writes the flags in the order Read expects; inside a Player's encoding these bytes sit
        /// between IsVisible and Volume.
        /// </summary>
        public override void Write(PlayerCaps value, BigEndianStream stream) {
                FfiConverterBoolean.INSTANCE.Write(value.LineIn, stream);
                FfiConverterBoolean.INSTANCE.Write(value.TvInput, stream);
                FfiConverterBoolean.INSTANCE.Write(value.FixedVolume, stream);
                FfiConverterBoolean.INSTANCE.Write(value.IsPortable, stream);
        }
    }
}
namespace LocoSonos.Ffi.Model {
    /// <summary>
    /// One queue entry; Position and Title are required, while Artist, Album, DurationMs and ArtKey
    /// may be null.
    /// </summary>
    public record QueueItem:
        System.IEquatable<QueueItem>
    {
        uint position;
        string title;
        string? artist;
        string? album;
        /// <summary>
        /// Nullable unsigned 64-bit duration; null and 0 are different values and compare unequal.
        /// </summary>
        ulong? durationMs;
        string? artKey;
        /// <summary>
        /// Stores the arguments unchanged; Title is not checked for null.
        /// </summary>
        public QueueItem(uint Position, string Title, string? Artist, string? Album, ulong? DurationMs, string? ArtKey) {
            this.position = Position;
            this.title = Title;
            this.artist = Artist;
            this.album = Album;
            this.durationMs = DurationMs;
            this.artKey = ArtKey;
        }
        virtual protected System.Type EqualityContract => typeof(QueueItem);
        public uint Position { get => this.position; init => this.position = value; }
        public string Title { get => this.title; init => this.title = value; }
        public string? Artist { get => this.artist; init => this.artist = value; }
        public string? Album { get => this.album; init => this.album = value; }
        public ulong? DurationMs { get => this.durationMs; init => this.durationMs = value; }
        public string? ArtKey { get => this.artKey; init => this.artKey = value; }
        /// <summary>
        /// For example, "QueueItem { Position = 3, Title = Song, Artist = , Album = , DurationMs =
        /// 215000, ArtKey = }" when the three optional strings are null, because null values append
        /// nothing.
        /// </summary>
        public override string ToString() {
            var sb = new System.Text.StringBuilder("QueueItem");
            sb.Append(" { ");
            if (PrintMembers(sb)) sb.Append(' ');
            sb.Append('}');
            return sb.ToString();
        }
        /// <summary>
        /// DurationMs is appended as a boxed ulong?, so a value prints as digits and null prints as
        /// nothing.
        /// </summary>
        virtual protected bool PrintMembers(System.Text.StringBuilder builder) {
            System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();
            builder.Append("Position = ");
            builder.Append(Position);
            builder.Append(", Title = ");
            builder.Append(Title);
            builder.Append(", Artist = ");
            builder.Append(Artist);
            builder.Append(", Album = ");
            builder.Append(Album);
            builder.Append(", DurationMs = ");
            builder.Append(DurationMs);
            builder.Append(", ArtKey = ");
            builder.Append(ArtKey);
            return true;
        }
        public override int GetHashCode() {
            // Folds position, title, artist, album, durationMs and artKey in that order with the
            // multiplier -1521134295; null strings and a null duration each add 0.
            return (((((EqualityContract.GetHashCode() * -1521134295 + System.Collections.Generic.EqualityComparer<uint>.Default.GetHashCode(this.position)) * -1521134295 + System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(this.title)) * -1521134295 + System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(this.artist)) * -1521134295 + System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(this.album)) * -1521134295 + System.Collections.Generic.EqualityComparer<ulong?>.Default.GetHashCode(this.durationMs)) * -1521134295 + System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(this.artKey);
        }
        /// <summary>
        /// Two items are equal only if their runtime types match and all six fields match; two
        /// nulls count as equal, and a null duration never equals 0.
        /// </summary>
        virtual public bool Equals(QueueItem? other) {
            return (object)this == other || (
                (object?)other != null
                && EqualityContract == other.EqualityContract
                && System.Collections.Generic.EqualityComparer<uint>.Default.Equals(this.position, other.position)
                && System.Collections.Generic.EqualityComparer<string>.Default.Equals(this.title, other.title)
                && System.Collections.Generic.EqualityComparer<string>.Default.Equals(this.artist, other.artist)
                && System.Collections.Generic.EqualityComparer<string>.Default.Equals(this.album, other.album)
                && System.Collections.Generic.EqualityComparer<ulong?>.Default.Equals(this.durationMs, other.durationMs)
                && System.Collections.Generic.EqualityComparer<string>.Default.Equals(this.artKey, other.artKey));
        }

        /// <summary>
        /// Copies all six fields for with expressions; for example, item with { Position = 0 }
        /// leaves the title and metadata as they were.
        /// </summary>
        protected QueueItem(QueueItem original)
        {
            this.position = original.position;
            this.title = original.title;
            this.artist = original.artist;
            this.album = original.album;
            this.durationMs = original.durationMs;
            this.artKey = original.artKey;
        }

        /// <summary>
        /// The out parameters follow constructor order, which allows patterns such as var (pos,
        /// title, _, _, duration, _) = item.
        /// </summary>
        public void Deconstruct(out uint Position, out string Title, out string? Artist, out string? Album, out ulong? DurationMs, out string? ArtKey)
        {
            Position = this.Position;
            Title = this.Title;
            Artist = this.Artist;
            Album = this.Album;
            DurationMs = this.DurationMs;
            ArtKey = this.ArtKey;
        }
    }
}
namespace LocoSonos.Ffi.Model
{ 
    /// <summary>
    /// Encodes QueueItem as a 32-bit position, a required string, two optional strings, an optional
    /// 64-bit value and an optional string, in that order in Read, AllocationSize and Write.
    /// </summary>
    class FfiConverterTypeQueueItem: FfiConverterRustBuffer<QueueItem> {
        public static FfiConverterTypeQueueItem INSTANCE = new FfiConverterTypeQueueItem();

        /// <summary>
        /// The reads must mirror Write exactly; reading the optional UInt64 before Album, for
        /// example, would misread every byte after it.
        /// </summary>
        public override QueueItem Read(BigEndianStream stream) {
            return new QueueItem(
                FfiConverterUInt32.INSTANCE.Read(stream),
                FfiConverterString.INSTANCE.Read(stream),
                FfiConverterOptionalString.INSTANCE.Read(stream),
                FfiConverterOptionalString.INSTANCE.Read(stream),
                FfiConverterOptionalUInt64.INSTANCE.Read(stream),
                FfiConverterOptionalString.INSTANCE.Read(stream)
                );
        }

        /// <summary>
        /// Computed for each value by summing every field converter's size for that field, in the
        /// same order as Write.
        /// </summary>
        public override int AllocationSize(QueueItem value) {
            return (
                FfiConverterUInt32.INSTANCE.AllocationSize(value.Position)
                + FfiConverterString.INSTANCE.AllocationSize(value.Title)
                + FfiConverterOptionalString.INSTANCE.AllocationSize(value.Artist)
                + FfiConverterOptionalString.INSTANCE.AllocationSize(value.Album)
                + FfiConverterOptionalUInt64.INSTANCE.AllocationSize(value.DurationMs)
                + FfiConverterOptionalString.INSTANCE.AllocationSize(value.ArtKey)
            );
        }

        /// <summary>
        /// This order is the wire layout Read expects: Position, Title, Artist, Album, DurationMs,
        /// ArtKey.
        /// </summary>
        public override void Write(QueueItem value, BigEndianStream stream) {
                FfiConverterUInt32.INSTANCE.Write(value.Position, stream);
                FfiConverterString.INSTANCE.Write(value.Title, stream);
                FfiConverterOptionalString.INSTANCE.Write(value.Artist, stream);
                FfiConverterOptionalString.INSTANCE.Write(value.Album, stream);
                FfiConverterOptionalUInt64.INSTANCE.Write(value.DurationMs, stream);
                FfiConverterOptionalString.INSTANCE.Write(value.ArtKey, stream);
        }
    }
}
namespace LocoSonos.Ffi.Model {
    /// <summary>
    /// One page of a queue: an item array plus three unsigned 32-bit numbers, with value equality
    /// over those four fields.
    /// </summary>
    public record QueuePage:
        System.IEquatable<QueuePage>
    {
        /// <summary>
        /// An array field; equality, hashing and copying treat it by reference, so two pages that
        /// hold equal items in separate arrays compare unequal, and a copy shares the same array.
        /// </summary>
        QueueItem[] items;
        uint start;
        uint total;
        uint updateId;
        /// <summary>
        /// Keeps the caller's array without copying it, so later changes made through that array
        /// are visible through Items.
        /// </summary>
        public QueuePage(QueueItem[] Items, uint Start, uint Total, uint UpdateId) {
            this.items = Items;
            this.start = Start;
            this.total = Total;
            this.updateId = UpdateId;
        }
        virtual protected System.Type EqualityContract => typeof(QueuePage);
        public QueueItem[] Items { get => this.items; init => this.items = value; }
        public uint Start { get => this.start; init => this.start = value; }
        public uint Total { get => this.total; init => this.total = value; }
        public uint UpdateId { get => this.updateId; init => this.updateId = value; }
        public override string ToString() {
            var sb = new System.Text.StringBuilder("QueuePage");
            sb.Append(" { ");
            if (PrintMembers(sb)) sb.Append(' ');
            sb.Append('}');
            return sb.ToString();
        }
        virtual protected bool PrintMembers(System.Text.StringBuilder builder) {
            System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();
            builder.Append("Items = ");
            // StringBuilder.Append(object) calls the array's ToString, which gives its type name,
            // so the text shows "LocoSonos.Ffi.Model.QueueItem[]" rather than the items.
            builder.Append(Items);
            builder.Append(", Start = ");
            builder.Append(Start);
            builder.Append(", Total = ");
            builder.Append(Total);
            builder.Append(", UpdateId = ");
            builder.Append(UpdateId);
            return true;
        }
        public override int GetHashCode() {
            // The items hash comes from the array reference, so building a page with a new array
            // of equal items generally gives a different hash.
            return (((EqualityContract.GetHashCode() * -1521134295 + System.Collections.Generic.EqualityComparer<QueueItem[]>.Default.GetHashCode(this.items)) * -1521134295 + System.Collections.Generic.EqualityComparer<uint>.Default.GetHashCode(this.start)) * -1521134295 + System.Collections.Generic.EqualityComparer<uint>.Default.GetHashCode(this.total)) * -1521134295 + System.Collections.Generic.EqualityComparer<uint>.Default.GetHashCode(this.updateId);
        }
        /// <summary>
        /// Compares Items by reference, then Start, Total and UpdateId as plain numbers.
        /// </summary>
        virtual public bool Equals(QueuePage? other) {
            return (object)this == other || (
                (object?)other != null
                && EqualityContract == other.EqualityContract
                && System.Collections.Generic.EqualityComparer<QueueItem[]>.Default.Equals(this.items, other.items)
                && System.Collections.Generic.EqualityComparer<uint>.Default.Equals(this.start, other.start)
                && System.Collections.Generic.EqualityComparer<uint>.Default.Equals(this.total, other.total)
                && System.Collections.Generic.EqualityComparer<uint>.Default.Equals(this.updateId, other.updateId));
        }

        /// <summary>
        /// Shallow copy: page with { Start = 0 } gives a new QueuePage that points at the same
        /// QueueItem array.
        /// </summary>
        protected QueuePage(QueuePage original)
        {
            this.items = original.items;
            this.start = original.start;
            this.total = original.total;
            this.updateId = original.updateId;
        }

        /// <summary>
        /// Deconstructs into the array reference and the three numbers, in constructor order.
        /// </summary>
        public void Deconstruct(out QueueItem[] Items, out uint Start, out uint Total, out uint UpdateId)
        {
            Items = this.Items;
            Start = this.Start;
            Total = this.Total;
            UpdateId = this.UpdateId;
        }
    }
}
namespace LocoSonos.Ffi.Model
{ 
    /// <summary>
    /// Encodes QueuePage as the item sequence followed by three 32-bit values; the sequence
    /// converter encodes the whole array at the front.
    /// </summary>
    class FfiConverterTypeQueuePage: FfiConverterRustBuffer<QueuePage> {
        public static FfiConverterTypeQueuePage INSTANCE = new FfiConverterTypeQueuePage();

        /// <summary>
        /// Reads the item array first, then Start, Total and UpdateId; the counters start only
        /// after the array has been read, so the array's encoding has to mark its own end.
        /// </summary>
        public override QueuePage Read(BigEndianStream stream) {
            return new QueuePage(
                FfiConverterSequenceTypeQueueItem.INSTANCE.Read(stream),
                FfiConverterUInt32.INSTANCE.Read(stream),
                FfiConverterUInt32.INSTANCE.Read(stream),
                FfiConverterUInt32.INSTANCE.Read(stream)
                );
        }

        /// <summary>
        /// Adds the array's encoded size to three 32-bit sizes, so the total grows with the number
        /// and content of the items.
        /// </summary>
        public override int AllocationSize(QueuePage value) {
            return (
                FfiConverterSequenceTypeQueueItem.INSTANCE.AllocationSize(value.Items)
                + FfiConverterUInt32.INSTANCE.AllocationSize(value.Start)
                + FfiConverterUInt32.INSTANCE.AllocationSize(value.Total)
                + FfiConverterUInt32.INSTANCE.AllocationSize(value.UpdateId)
            );
        }

        /// <summary>
        /// Writes items, Start, Total and UpdateId, the same order Read consumes them.
        /// </summary>
        public override void Write(QueuePage value, BigEndianStream stream) {
                FfiConverterSequenceTypeQueueItem.INSTANCE.Write(value.Items, stream);
                FfiConverterUInt32.INSTANCE.Write(value.Start, stream);
                FfiConverterUInt32.INSTANCE.Write(value.Total, stream);
                FfiConverterUInt32.INSTANCE.Write(value.UpdateId, stream);
        }
    }
}
