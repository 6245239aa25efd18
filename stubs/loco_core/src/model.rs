//! The records, enums and errors that cross the boundary, each with its wire form. Field order is
//! the order of the bindings' converters.

use crate::wire::{Decode, Encode, Reader, Writer};

/// A record: fields written and read in declaration order.
macro_rules! record {
    ($name:ident { $($field:ident: $ty:ty),* $(,)? }) => {
        #[derive(Clone, Debug, PartialEq)]
        pub struct $name { $(pub $field: $ty),* }

        impl Encode for $name {
            fn write(&self, w: &mut Writer) {
                $(self.$field.write(w);)*
            }
        }

        impl Decode for $name {
            fn read(r: &mut Reader) -> Result<Self, String> {
                Ok($name { $($field: <$ty>::read(r)?),* })
            }
        }
    };
}

/// An enum without fields: the tag is the declaration index plus one.
macro_rules! tags {
    ($name:ident { $($variant:ident),* $(,)? }) => {
        #[derive(Clone, Copy, Debug, PartialEq, Eq)]
        pub enum $name { $($variant),* }

        impl Encode for $name {
            fn write(&self, w: &mut Writer) {
                (*self as i32 + 1).write(w);
            }
        }

        impl Decode for $name {
            fn read(r: &mut Reader) -> Result<Self, String> {
                const ALL: &[$name] = &[$($name::$variant),*];
                let tag = r.i32()?;
                usize::try_from(tag).ok().and_then(|t| t.checked_sub(1)).and_then(|i| ALL.get(i)).copied()
                    .ok_or_else(|| format!("bad {} tag {}", stringify!($name), tag))
            }
        }
    };
}

tags!(Generation { S1, S2, Unknown });
tags!(TransportState {
    Playing,
    PausedPlayback,
    Stopped,
    Transitioning
});
tags!(RepeatMode { Off, All, One });
tags!(SourceKind {
    Queue,
    Radio,
    LineIn,
    Tv,
    Other
});
tags!(ItemKind {
    Favourite,
    Playlist,
    Radio,
    Artist,
    Album,
    Track,
    Genre,
    Composer,
    Folder,
    Other
});
tags!(PlayAction {
    PlayNow,
    PlayNext,
    AddToEnd,
    ReplaceQueue
});
tags!(Weekday {
    Mon,
    Tue,
    Wed,
    Thu,
    Fri,
    Sat,
    Sun
});

record!(PlayMode {
    shuffle: bool,
    repeat: RepeatMode
});

record!(PlayerCaps {
    line_in: bool,
    tv_input: bool,
    fixed_volume: bool,
    is_portable: bool
});

record!(Player {
    id: String,
    room_name: String,
    model_name: String,
    model_number: String,
    ip: String,
    software_version: String,
    icon: Option<String>,
    is_visible: bool,
    capabilities: PlayerCaps,
    volume: u8,
    muted: bool,
    online: bool,
});

record!(NowPlaying {
    title: String,
    artist: Option<String>,
    album: Option<String>,
    station: Option<String>,
    duration_ms: Option<u64>,
    art_key: Option<String>,
    uri: String,
    queue_position: Option<u32>,
});

record!(Group {
    id: String,
    coordinator_id: String,
    member_ids: Vec<String>,
    display_name: String,
    transport: TransportState,
    play_mode: PlayMode,
    crossfade: bool,
    now_playing: Option<NowPlaying>,
    position_ms: u64,
    position_sampled_at_ms: u64,
    group_volume: u8,
    group_muted: bool,
    sleep_timer_remaining_s: Option<u32>,
    sleep_timer_sampled_at_ms: u64,
    source: SourceKind,
});

record!(Household {
    id: String,
    generation: Generation,
    players: Vec<Player>,
    groups: Vec<Group>,
    last_updated_ms: u64,
    stale: bool,
});

record!(QueueItem {
    position: u32,
    title: String,
    artist: Option<String>,
    album: Option<String>,
    duration_ms: Option<u64>,
    art_key: Option<String>,
});

record!(QueuePage { items: Vec<QueueItem>, start: u32, total: u32, update_id: u32 });

record!(BrowseItem {
    id: String,
    parent_id: String,
    title: String,
    subtitle: Option<String>,
    kind: ItemKind,
    art_key: Option<String>,
    playable: bool,
    browsable: bool,
    uri: Option<String>,
    metadata: Option<String>,
    queueable: bool,
});

record!(BrowsePage { items: Vec<BrowseItem>, start: u32, total: u32, update_id: u32 });

record!(SearchResults { artists: Vec<BrowseItem>, albums: Vec<BrowseItem>, tracks: Vec<BrowseItem> });

record!(SpeakerClock {
    local_time: String,
    utc_time: String,
    utc_offset_minutes: i32
});

record!(Alarm {
    id: String,
    room_id: String,
    start_time: String,
    duration: String,
    recurrence: Recurrence,
    enabled: bool,
    program_uri: Option<String>,
    program_title: Option<String>,
    program_metadata: Option<String>,
    play_mode: PlayMode,
    volume: u8,
    include_linked_zones: bool,
});

record!(CoreConfig {
    cache_dir: String,
    manual_ips: Vec<String>,
    preferred_interface: Option<String>,
    disable_ssdp: bool,
    enable_s1_experimental: bool,
    force_polling: bool,
    command_timeout_ms: u32,
    internet_art: bool,
});

#[derive(Clone, Debug, PartialEq)]
pub enum Recurrence {
    Once,
    Daily,
    Weekdays,
    Weekends,
    Custom(Vec<Weekday>),
}

impl Encode for Recurrence {
    fn write(&self, w: &mut Writer) {
        match self {
            Recurrence::Once => 1i32.write(w),
            Recurrence::Daily => 2i32.write(w),
            Recurrence::Weekdays => 3i32.write(w),
            Recurrence::Weekends => 4i32.write(w),
            Recurrence::Custom(days) => {
                5i32.write(w);
                days.write(w);
            }
        }
    }
}

impl Decode for Recurrence {
    fn read(r: &mut Reader) -> Result<Self, String> {
        Ok(match r.i32()? {
            1 => Recurrence::Once,
            2 => Recurrence::Daily,
            3 => Recurrence::Weekdays,
            4 => Recurrence::Weekends,
            5 => Recurrence::Custom(Decode::read(r)?),
            t => return Err(format!("bad Recurrence tag {t}")),
        })
    }
}

#[derive(Clone, Debug, PartialEq)]
pub enum CoreStatus {
    Discovering,
    Ready,
    PollingFallback,
    NoSpeakers,
    NetworkError {
        message: String,
        local_network_denied: bool,
    },
}

impl Encode for CoreStatus {
    fn write(&self, w: &mut Writer) {
        match self {
            CoreStatus::Discovering => 1i32.write(w),
            CoreStatus::Ready => 2i32.write(w),
            CoreStatus::PollingFallback => 3i32.write(w),
            CoreStatus::NoSpeakers => 4i32.write(w),
            CoreStatus::NetworkError {
                message,
                local_network_denied,
            } => {
                5i32.write(w);
                message.write(w);
                local_network_denied.write(w);
            }
        }
    }
}

#[derive(Clone, Debug, PartialEq)]
pub enum StateDelta {
    HouseholdUpdated(Household),
    HouseholdRemoved(String),
    GroupUpdated(String, Group),
    PlayerUpdated(String, Player),
    QueueChanged(String, String),
    ContentChanged(String, String),
    AlarmsChanged(String),
}

impl Encode for StateDelta {
    fn write(&self, w: &mut Writer) {
        match self {
            StateDelta::HouseholdUpdated(h) => {
                1i32.write(w);
                h.write(w);
            }
            StateDelta::HouseholdRemoved(hh) => {
                2i32.write(w);
                hh.write(w);
            }
            StateDelta::GroupUpdated(hh, g) => {
                3i32.write(w);
                hh.write(w);
                g.write(w);
            }
            StateDelta::PlayerUpdated(hh, p) => {
                4i32.write(w);
                hh.write(w);
                p.write(w);
            }
            StateDelta::QueueChanged(hh, coordinator) => {
                5i32.write(w);
                hh.write(w);
                coordinator.write(w);
            }
            StateDelta::ContentChanged(hh, object_id) => {
                6i32.write(w);
                hh.write(w);
                object_id.write(w);
            }
            StateDelta::AlarmsChanged(hh) => {
                7i32.write(w);
                hh.write(w);
            }
        }
    }
}

#[derive(Clone, Debug, PartialEq)]
pub enum LocoError {
    Timeout,
    Unreachable(String),
    UpnpFault(i32, String),
    NotCoordinator,
    Unsupported(String),
    Parse(String),
    Io(String),
    NotFound(String),
    NotPlayable(String),
}

impl Encode for LocoError {
    fn write(&self, w: &mut Writer) {
        match self {
            LocoError::Timeout => 1i32.write(w),
            LocoError::Unreachable(player) => {
                2i32.write(w);
                player.write(w);
            }
            LocoError::UpnpFault(code, description) => {
                3i32.write(w);
                code.write(w);
                description.write(w);
            }
            LocoError::NotCoordinator => 4i32.write(w),
            LocoError::Unsupported(feature) => {
                5i32.write(w);
                feature.write(w);
            }
            LocoError::Parse(context) => {
                6i32.write(w);
                context.write(w);
            }
            LocoError::Io(message) => {
                7i32.write(w);
                message.write(w);
            }
            LocoError::NotFound(id) => {
                8i32.write(w);
                id.write(w);
            }
            LocoError::NotPlayable(message) => {
                9i32.write(w);
                message.write(w);
            }
        }
    }
}

impl Decode for LocoError {
    fn read(r: &mut Reader) -> Result<Self, String> {
        Ok(match r.i32()? {
            1 => LocoError::Timeout,
            2 => LocoError::Unreachable(Decode::read(r)?),
            3 => LocoError::UpnpFault(Decode::read(r)?, Decode::read(r)?),
            4 => LocoError::NotCoordinator,
            5 => LocoError::Unsupported(Decode::read(r)?),
            6 => LocoError::Parse(Decode::read(r)?),
            7 => LocoError::Io(Decode::read(r)?),
            8 => LocoError::NotFound(Decode::read(r)?),
            9 => LocoError::NotPlayable(Decode::read(r)?),
            t => return Err(format!("bad LocoError tag {t}")),
        })
    }
}

impl LocoError {
    /// One plain sentence for the user.
    pub fn message(&self) -> String {
        fn bare(s: &str) -> &str {
            s.trim().trim_end_matches('.')
        }
        match self {
            LocoError::Timeout => "The speaker did not answer in time.".to_string(),
            LocoError::Unreachable(player) => {
                format!("The speaker \"{}\" could not be reached.", bare(player))
            }
            LocoError::UpnpFault(code, description) => {
                format!(
                    "The speaker refused the request (error {code}: {}).",
                    bare(description)
                )
            }
            LocoError::NotCoordinator => {
                "That speaker is not leading its group, so it cannot take this command.".to_string()
            }
            LocoError::Unsupported(feature) => {
                format!("{} is not supported by this speaker.", bare(feature))
            }
            LocoError::Parse(context) => format!(
                "The speaker's answer could not be read ({}).",
                bare(context)
            ),
            LocoError::Io(message) => format!(
                "A local file could not be read or written: {}.",
                bare(message)
            ),
            LocoError::NotFound(id) => format!("Nothing with the id \"{}\" was found.", bare(id)),
            LocoError::NotPlayable(message) => {
                format!("This item cannot be played: {}.", bare(message))
            }
        }
    }
}
