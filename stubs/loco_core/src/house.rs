//! The simulated households: what the data file describes (rooms, groups with their queues, the
//! music library, favourites, stations, saved playlists, alarms, the speakers' UTC offset), the
//! parser for that file, and the view of what discovery found.

use std::collections::{HashMap, HashSet};

use crate::model::*;

/// One household with everything the speakers hold.
#[derive(Clone, Debug)]
pub struct Home {
    pub id: String,
    pub generation: Generation,
    pub utc_offset_minutes: i32,
    pub players: Vec<Player>,
    pub groups: Vec<GroupState>,
    pub library: Library,
    pub alarms: Vec<Alarm>,
    pub updated_ms: u64,
}

/// A group as the speakers keep it; `members[0]` is the coordinator.
#[derive(Clone, Debug)]
pub struct GroupState {
    pub members: Vec<String>,
    /// The number after the coordinator in the group id.
    pub seq: u32,
    pub transport: TransportState,
    pub play_mode: PlayMode,
    pub crossfade: bool,
    pub source: SourceKind,
    pub queue: Vec<TrackRef>,
    /// The current queue position, from 1.
    pub current: Option<u32>,
    /// The station playing when `source` is Radio.
    pub station: Option<String>,
    pub position_ms: u64,
    pub sampled_at_ms: u64,
    pub sleep_remaining_s: Option<u32>,
    pub sleep_sampled_at_ms: u64,
    /// The room whose input plays when `source` is LineIn or Tv.
    pub input: Option<String>,
    /// Changes with every edit of the queue.
    pub queue_update: u32,
}

/// A track of an album: `number` counts from 1.
#[derive(Clone, Debug, PartialEq, Eq, Hash)]
pub struct TrackRef {
    pub album: String,
    pub number: u32,
}

#[derive(Clone, Debug, Default)]
pub struct Library {
    pub artists: Vec<Artist>,
    pub albums: Vec<Album>,
    pub stations: Vec<Station>,
    pub playlists: Vec<Playlist>,
    pub favourites: Vec<Favourite>,
    /// Changes with every edit of the saved playlists.
    pub update_id: u32,
}

#[derive(Clone, Debug)]
pub struct Artist {
    pub id: String,
    pub name: String,
}

#[derive(Clone, Debug)]
pub struct Album {
    pub id: String,
    pub title: String,
    pub artist: String,
    pub genre: Option<String>,
    pub composer: Option<String>,
    pub tracks: Vec<Track>,
}

#[derive(Clone, Debug)]
pub struct Track {
    pub title: String,
    pub seconds: u32,
    /// An artist id when the track's artist is not the album's.
    pub artist: Option<String>,
    pub composer: Option<String>,
}

#[derive(Clone, Debug)]
pub struct Station {
    pub id: String,
    pub title: String,
    pub description: Option<String>,
}

#[derive(Clone, Debug)]
pub struct Playlist {
    pub id: String,
    /// The number in its object id, "SQ:<number>".
    pub number: u32,
    pub title: String,
    pub tracks: Vec<TrackRef>,
}

#[derive(Clone, Debug)]
pub struct Favourite {
    pub title: String,
    pub target: Target,
}

#[derive(Clone, Debug, PartialEq)]
pub enum Target {
    Album(String),
    Track(TrackRef),
    Radio(String),
    Playlist(String),
}

impl Library {
    pub fn album(&self, id: &str) -> Option<&Album> {
        self.albums.iter().find(|a| a.id == id)
    }

    pub fn track(&self, r: &TrackRef) -> Option<(&Album, &Track)> {
        let album = self.album(&r.album)?;
        let track = album.tracks.get((r.number as usize).checked_sub(1)?)?;
        Some((album, track))
    }

    pub fn artist_name(&self, id: &str) -> Option<&str> {
        self.artists
            .iter()
            .find(|a| a.id == id)
            .map(|a| a.name.as_str())
    }

    /// The artist shown for a track: its own, else the album's.
    pub fn track_artist(&self, album: &Album, track: &Track) -> Option<&str> {
        self.artist_name(track.artist.as_deref().unwrap_or(&album.artist))
    }

    pub fn station(&self, id: &str) -> Option<&Station> {
        self.stations.iter().find(|s| s.id == id)
    }

    pub fn playlist(&self, id: &str) -> Option<&Playlist> {
        self.playlists.iter().find(|p| p.id == id)
    }

    /// The title of a target, if it exists.
    pub fn target_title(&self, target: &Target) -> Option<String> {
        match target {
            Target::Album(id) => self.album(id).map(|a| a.title.clone()),
            Target::Track(r) => self.track(r).map(|(_, t)| t.title.clone()),
            Target::Radio(id) => self.station(id).map(|s| s.title.clone()),
            Target::Playlist(id) => self.playlist(id).map(|p| p.title.clone()),
        }
    }

    pub fn now_playing_track(
        &self,
        r: &TrackRef,
        queue_position: Option<u32>,
    ) -> Option<NowPlaying> {
        let (album, track) = self.track(r)?;
        Some(NowPlaying {
            title: track.title.clone(),
            artist: self.track_artist(album, track).map(str::to_string),
            album: Some(album.title.clone()),
            station: None,
            duration_ms: Some(track.seconds as u64 * 1000),
            art_key: Some(art_key(&album.id)),
            uri: track_uri(r),
            queue_position,
        })
    }
}

/// A group's id: its coordinator's id and the group's number.
pub fn group_id(coordinator: &str, seq: u32) -> String {
    format!("{coordinator}:{seq}")
}

pub fn art_key(album_id: &str) -> String {
    format!("art:{album_id}")
}

pub fn track_uri(r: &TrackRef) -> String {
    format!("loco:track:{}/{}", r.album, r.number)
}

pub fn target_uri(target: &Target) -> String {
    match target {
        Target::Album(id) => format!("loco:album:{id}"),
        Target::Track(r) => track_uri(r),
        Target::Radio(id) => format!("loco:radio:{id}"),
        Target::Playlist(id) => format!("loco:playlist:{id}"),
    }
}

impl GroupState {
    /// Plays the queue from the start of `position` (from 1).
    pub fn play_at(&mut self, position: u32, now: u64) {
        self.source = SourceKind::Queue;
        self.station = None;
        self.current = Some(position);
        self.position_ms = 0;
        self.sampled_at_ms = now;
        self.transport = TransportState::Playing;
    }

    pub fn solo(player: &str, now: u64) -> Self {
        GroupState {
            members: vec![player.to_string()],
            seq: 1,
            transport: TransportState::Stopped,
            play_mode: PlayMode {
                shuffle: false,
                repeat: RepeatMode::Off,
            },
            crossfade: false,
            source: SourceKind::Queue,
            queue: Vec::new(),
            current: None,
            station: None,
            position_ms: 0,
            sampled_at_ms: now,
            sleep_remaining_s: None,
            sleep_sampled_at_ms: now,
            input: None,
            queue_update: 1,
        }
    }
}

/// The players found: every room when the search is on, plus the rooms at a manual address.
pub fn discover(homes: &[Home], config: &CoreConfig) -> HashSet<String> {
    let manual: HashSet<&str> = config
        .manual_ips
        .iter()
        .map(|ip| ip.trim().split(':').next().unwrap_or(""))
        .collect();
    homes
        .iter()
        .flat_map(|h| &h.players)
        .filter(|p| !config.disable_ssdp || manual.contains(p.ip.as_str()))
        .map(|p| p.id.clone())
        .collect()
}

impl Home {
    pub fn player(&self, id: &str) -> Option<&Player> {
        self.players.iter().find(|p| p.id == id)
    }

    /// The found members of a group, coordinator first; empty when none was found.
    pub fn found_members<'a>(
        &'a self,
        group: &'a GroupState,
        found: &HashSet<String>,
    ) -> Vec<&'a Player> {
        group
            .members
            .iter()
            .filter(|m| found.contains(*m))
            .filter_map(|m| self.player(m))
            .collect()
    }

    pub fn now_playing(&self, group: &GroupState) -> Option<NowPlaying> {
        match group.source {
            SourceKind::Queue => {
                let position = group.current?;
                let r = group.queue.get((position as usize).checked_sub(1)?)?;
                self.library.now_playing_track(r, Some(position))
            }
            SourceKind::Radio => {
                let station = self.library.station(group.station.as_deref()?)?;
                Some(NowPlaying {
                    title: station.title.clone(),
                    artist: None,
                    album: None,
                    station: Some(station.title.clone()),
                    duration_ms: None,
                    art_key: None,
                    uri: target_uri(&Target::Radio(station.id.clone())),
                    queue_position: None,
                })
            }
            SourceKind::LineIn | SourceKind::Tv => crate::playback::input_now_playing(self, group),
            _ => None,
        }
    }

    /// Where the group is in its track at `now`: moved on since the sample while playing, and
    /// never past the track's end.
    pub fn position_at(&self, group: &GroupState, now: u64) -> u64 {
        if group.transport != TransportState::Playing {
            return group.position_ms;
        }
        let end = self
            .now_playing(group)
            .and_then(|n| n.duration_ms)
            .unwrap_or(u64::MAX);
        (group.position_ms + now.saturating_sub(group.sampled_at_ms)).min(end)
    }

    /// A group as the found players show it: unfound members are left out and, if the
    /// coordinator is one of them, the first found member leads.
    pub fn group_view(
        &self,
        group: &GroupState,
        found: &HashSet<String>,
        now: u64,
    ) -> Option<Group> {
        let members = self.found_members(group, found);
        let coordinator = members.first()?;
        let now_playing = self.now_playing(group);
        let (position_ms, sampled_at) = match group.transport {
            TransportState::Playing => (self.position_at(group, now), now),
            _ => (group.position_ms, group.sampled_at_ms),
        };
        let volume_sum: u32 = members.iter().map(|p| p.volume as u32).sum();
        let count = members.len() as u32;
        let (sleep_remaining_s, sleep_sampled_at_ms) = group.sleep_at(now);
        Some(Group {
            id: group_id(&coordinator.id, group.seq),
            coordinator_id: coordinator.id.clone(),
            member_ids: members.iter().map(|p| p.id.clone()).collect(),
            display_name: members
                .iter()
                .map(|p| p.room_name.as_str())
                .collect::<Vec<_>>()
                .join(" + "),
            transport: group.transport,
            play_mode: group.play_mode.clone(),
            crossfade: group.crossfade,
            now_playing,
            position_ms,
            position_sampled_at_ms: sampled_at,
            group_volume: ((volume_sum + count / 2) / count) as u8,
            group_muted: members.iter().all(|p| p.muted),
            sleep_timer_remaining_s: sleep_remaining_s,
            sleep_timer_sampled_at_ms: sleep_sampled_at_ms,
            source: group.source,
        })
    }

    /// The household as the found players show it; None when none of its players was found.
    pub fn view(&self, found: &HashSet<String>, now: u64) -> Option<Household> {
        let players: Vec<Player> = self
            .players
            .iter()
            .filter(|p| found.contains(&p.id))
            .cloned()
            .collect();
        if players.is_empty() {
            return None;
        }
        Some(Household {
            id: self.id.clone(),
            generation: self.generation,
            players,
            groups: self
                .groups
                .iter()
                .filter_map(|g| self.group_view(g, found, now))
                .collect(),
            last_updated_ms: self.updated_ms,
            stale: false,
        })
    }
}

/// One data line: its fixed fields and its attributes.
struct Line<'a> {
    number: usize,
    fields: Vec<&'a str>,
    attrs: HashMap<&'a str, &'a str>,
}

impl<'a> Line<'a> {
    /// Splits the fields after the keyword: `fixed` must be there, up to `optional` more may
    /// follow, and the rest are attributes.
    fn new(number: usize, rest: &'a str, fixed: usize, optional: usize) -> Result<Self, String> {
        let all: Vec<&str> = rest.split('|').map(str::trim).collect();
        if all.len() < fixed {
            return Err(format!("line {number}: {fixed} fields expected"));
        }
        let positional = all.len().min(fixed + optional);
        let mut line = Line {
            number,
            fields: all[..positional].to_vec(),
            attrs: HashMap::new(),
        };
        for extra in &all[positional..] {
            let (key, value) = extra.split_once('=').unwrap_or((extra, ""));
            line.attrs.insert(key.trim(), value.trim());
        }
        Ok(line)
    }

    fn err(&self, message: impl std::fmt::Display) -> String {
        format!("line {}: {}", self.number, message)
    }

    fn take(&mut self, key: &str) -> Option<&'a str> {
        self.attrs.remove(key)
    }

    fn flag(&mut self, key: &str) -> bool {
        self.attrs.remove(key).is_some()
    }

    fn number<T: std::str::FromStr>(&self, text: &str, what: &str) -> Result<T, String> {
        text.parse()
            .map_err(|_| self.err(format!("bad {what} \"{text}\"")))
    }

    fn take_number<T: std::str::FromStr>(&mut self, key: &str) -> Result<Option<T>, String> {
        match self.take(key) {
            None => Ok(None),
            Some(text) => self.number(text, key).map(Some),
        }
    }

    fn volume(&mut self, default: u8) -> Result<u8, String> {
        Ok(self.take_number("volume")?.unwrap_or(default))
    }

    fn repeat(&mut self) -> Result<RepeatMode, String> {
        match self.take("repeat").unwrap_or("off") {
            "off" => Ok(RepeatMode::Off),
            "all" => Ok(RepeatMode::All),
            "one" => Ok(RepeatMode::One),
            other => Err(self.err(format!("bad repeat \"{other}\""))),
        }
    }

    fn track_ref(&self, text: &str) -> Result<TrackRef, String> {
        let (album, number) = text
            .split_once('/')
            .ok_or_else(|| self.err(format!("bad track \"{text}\"")))?;
        Ok(TrackRef {
            album: album.to_string(),
            number: self.number(number, "track number")?,
        })
    }

    fn target(&self, text: &str) -> Result<Target, String> {
        Ok(match text.split_once(':') {
            Some(("album", id)) => Target::Album(id.to_string()),
            Some(("track", r)) => Target::Track(self.track_ref(r)?),
            Some(("radio", id)) => Target::Radio(id.to_string()),
            Some(("playlist", id)) => Target::Playlist(id.to_string()),
            _ => return Err(self.err(format!("bad target \"{text}\""))),
        })
    }
}

fn recurrence(text: &str) -> Option<Recurrence> {
    Some(match text {
        "once" => Recurrence::Once,
        "daily" => Recurrence::Daily,
        "weekdays" => Recurrence::Weekdays,
        "weekends" => Recurrence::Weekends,
        days => Recurrence::Custom(
            days.split(',')
                .map(|d| match d.trim() {
                    "mon" => Some(Weekday::Mon),
                    "tue" => Some(Weekday::Tue),
                    "wed" => Some(Weekday::Wed),
                    "thu" => Some(Weekday::Thu),
                    "fri" => Some(Weekday::Fri),
                    "sat" => Some(Weekday::Sat),
                    "sun" => Some(Weekday::Sun),
                    _ => None,
                })
                .collect::<Option<Vec<_>>>()?,
        ),
    })
}

pub fn is_clock_time(text: &str) -> bool {
    let parts: Vec<&str> = text.split(':').collect();
    parts.len() == 3
        && parts
            .iter()
            .all(|p| p.len() == 2 && p.bytes().all(|b| b.is_ascii_digit()))
}

/// What the household file describes.
pub struct HouseholdFile {
    pub homes: Vec<Home>,
    /// This computer may not reach the local network, so discovery finds nothing.
    pub local_network_denied: bool,
}

/// Reads the household file. `now` (ms since the Unix epoch) stamps positions and updates.
pub fn parse(text: &str, now: u64) -> Result<HouseholdFile, String> {
    let mut homes: Vec<Home> = Vec::new();
    let mut local_network_denied = false;
    let mut programs: Vec<(usize, Target)> = Vec::new();
    for (index, raw) in text.lines().enumerate() {
        let number = index + 1;
        let text = raw.trim();
        if text.is_empty() || text.starts_with('#') {
            continue;
        }
        let (keyword, rest) = text.split_once(char::is_whitespace).unwrap_or((text, ""));
        if keyword == "local_network" {
            match rest.trim() {
                "denied" => local_network_denied = true,
                other => return Err(format!("line {number}: bad local_network \"{other}\"")),
            }
            continue;
        }
        if keyword == "household" {
            let mut line = Line::new(number, rest, 2, 0)?;
            let generation = match line.fields[1] {
                "S1" => Generation::S1,
                "S2" => Generation::S2,
                other => return Err(line.err(format!("bad generation \"{other}\""))),
            };
            let utc_offset_minutes = line.take_number("utc_offset")?.unwrap_or(0);
            finish_home(homes.last_mut(), &mut programs, now);
            homes.push(Home {
                id: line.fields[0].to_string(),
                generation,
                utc_offset_minutes,
                players: Vec::new(),
                groups: Vec::new(),
                library: Library::default(),
                alarms: Vec::new(),
                updated_ms: now,
            });
            continue;
        }
        let home = homes
            .last_mut()
            .ok_or_else(|| format!("line {number}: \"household\" line expected first"))?;
        let library = &mut home.library;
        match keyword {
            "room" => {
                let mut line = Line::new(number, rest, 6, 0)?;
                let mut caps = PlayerCaps {
                    line_in: false,
                    tv_input: false,
                    fixed_volume: false,
                    is_portable: false,
                };
                for cap in line
                    .take("caps")
                    .unwrap_or("")
                    .split(',')
                    .map(str::trim)
                    .filter(|c| !c.is_empty())
                {
                    match cap {
                        "line_in" => caps.line_in = true,
                        "tv" => caps.tv_input = true,
                        "fixed_volume" => caps.fixed_volume = true,
                        "portable" => caps.is_portable = true,
                        other => return Err(line.err(format!("bad capability \"{other}\""))),
                    }
                }
                let f = &line.fields;
                let mut player = Player {
                    id: f[0].to_string(),
                    room_name: f[1].to_string(),
                    model_name: f[2].to_string(),
                    model_number: f[3].to_string(),
                    ip: f[4].to_string(),
                    software_version: f[5].to_string(),
                    icon: None,
                    is_visible: true,
                    capabilities: caps,
                    volume: 0,
                    muted: false,
                    online: true,
                };
                player.icon = line.take("icon").map(str::to_string);
                player.volume = line.volume(20)?;
                player.muted = line.flag("muted");
                player.online = !line.flag("offline");
                home.players.push(player);
            }
            "group" => {
                let mut line = Line::new(number, rest, 1, 0)?;
                let mut group = GroupState::solo("", now);
                group.members = line.fields[0]
                    .split_whitespace()
                    .map(str::to_string)
                    .collect();
                group.transport = match line.take("state").unwrap_or("stopped") {
                    "playing" => TransportState::Playing,
                    "paused" => TransportState::PausedPlayback,
                    "stopped" => TransportState::Stopped,
                    other => return Err(line.err(format!("bad state \"{other}\""))),
                };
                if let Some(queue) = line.take("queue") {
                    group.queue = queue
                        .split_whitespace()
                        .map(|t| line.track_ref(t))
                        .collect::<Result<_, _>>()?;
                }
                group.current = line.take_number("track")?;
                group.position_ms = line.take_number::<u64>("position")?.unwrap_or(0) * 1000;
                group.crossfade = line.flag("crossfade");
                group.play_mode = PlayMode {
                    shuffle: line.flag("shuffle"),
                    repeat: line.repeat()?,
                };
                home.groups.push(group);
            }
            "artist" => {
                let line = Line::new(number, rest, 2, 0)?;
                library.artists.push(Artist {
                    id: line.fields[0].to_string(),
                    name: line.fields[1].to_string(),
                });
            }
            "album" => {
                let mut line = Line::new(number, rest, 3, 0)?;
                let album = Album {
                    id: line.fields[0].to_string(),
                    title: line.fields[1].to_string(),
                    artist: line.fields[2].to_string(),
                    genre: line.take("genre").map(str::to_string),
                    composer: line.take("composer").map(str::to_string),
                    tracks: Vec::new(),
                };
                library.albums.push(album);
            }
            "track" => {
                let mut line = Line::new(number, rest, 3, 0)?;
                let track = Track {
                    title: line.fields[1].to_string(),
                    seconds: line.number(line.fields[2], "duration")?,
                    artist: line.take("artist").map(str::to_string),
                    composer: line.take("composer").map(str::to_string),
                };
                let album = library.albums.iter_mut().find(|a| a.id == line.fields[0]);
                let album =
                    album.ok_or_else(|| line.err(format!("no album \"{}\"", line.fields[0])))?;
                album.tracks.push(track);
            }
            "radio" => {
                let line = Line::new(number, rest, 2, 1)?;
                library.stations.push(Station {
                    id: line.fields[0].to_string(),
                    title: line.fields[1].to_string(),
                    description: line.fields.get(2).map(|d| d.to_string()),
                });
            }
            "playlist" => {
                let line = Line::new(number, rest, 3, 0)?;
                let tracks = line.fields[2]
                    .split_whitespace()
                    .map(|t| line.track_ref(t))
                    .collect::<Result<_, _>>()?;
                library.playlists.push(Playlist {
                    id: line.fields[0].to_string(),
                    number: library.playlists.len() as u32 + 1,
                    title: line.fields[1].to_string(),
                    tracks,
                });
            }
            "favourite" => {
                let line = Line::new(number, rest, 2, 0)?;
                let target = line.target(line.fields[1])?;
                library.favourites.push(Favourite {
                    title: line.fields[0].to_string(),
                    target,
                });
            }
            "alarm" => {
                let mut line = Line::new(number, rest, 6, 0)?;
                let f = line.fields.clone();
                let recurrence = recurrence(f[4])
                    .ok_or_else(|| line.err(format!("bad recurrence \"{}\"", f[4])))?;
                let enabled = match f[5] {
                    "on" => true,
                    "off" => false,
                    other => {
                        return Err(line.err(format!("\"on\" or \"off\" expected, not \"{other}\"")))
                    }
                };
                let program = match line.take("program") {
                    Some(text) => Some(line.target(text)?),
                    None => None,
                };
                let alarm = Alarm {
                    id: f[0].to_string(),
                    room_id: f[1].to_string(),
                    start_time: f[2].to_string(),
                    duration: f[3].to_string(),
                    recurrence,
                    enabled,
                    program_uri: program.as_ref().map(target_uri),
                    program_title: None,
                    program_metadata: None,
                    play_mode: PlayMode {
                        shuffle: line.flag("shuffle"),
                        repeat: line.repeat()?,
                    },
                    volume: line.volume(20)?,
                    include_linked_zones: line.flag("linked"),
                };
                if let Some(target) = program {
                    programs.push((home.alarms.len(), target));
                }
                home.alarms.push(alarm);
            }
            other => return Err(format!("line {number}: unknown keyword \"{other}\"")),
        }
    }
    finish_home(homes.last_mut(), &mut programs, now);
    Ok(HouseholdFile {
        homes,
        local_network_denied,
    })
}

/// Names the alarms' programs of a finished household and gives each room left out of every
/// group a group of its own.
fn finish_home(home: Option<&mut Home>, programs: &mut Vec<(usize, Target)>, now: u64) {
    let Some(home) = home else { return };
    for (alarm, target) in programs.drain(..) {
        home.alarms[alarm].program_title = home.library.target_title(&target);
    }
    let ungrouped: Vec<String> = home
        .players
        .iter()
        .filter(|p| !home.groups.iter().any(|g| g.members.contains(&p.id)))
        .map(|p| p.id.clone())
        .collect();
    home.groups
        .extend(ungrouped.iter().map(|p| GroupState::solo(p, now)));
}
