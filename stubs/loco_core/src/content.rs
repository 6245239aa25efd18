//! What the speakers hold besides playback: the groups' queues, the content directory (favourites,
//! saved playlists, radio, shares and the music library), playing an item, search, alarms, the
//! speakers' clock and album art.
//!
//! Object ids: "FV:2" holds the favourites "FV:2/<n>" (from 1, in file order); "SQ:" the saved
//! playlists "SQ:<n>"; "R:0/0" the stations "R:0/0/<station id>"; "S:" the one share "S:/Music"
//! (when the library holds anything), which holds the albums. The library segments "A:ARTIST",
//! "A:ALBUMARTIST", "A:ALBUM", "A:TRACKS", "A:GENRE" and "A:COMPOSER" hold "A:ARTIST/<artist id>",
//! "A:ALBUMARTIST/<artist id>", "A:ALBUM/<album id>", "A:TRACKS/<album id>/<track number>",
//! "A:GENRE/<genre>" and "A:COMPOSER/<name>"; artists and genres hold albums, albums, playlists
//! and composers hold tracks.

use std::fs;
use std::path::{Path, PathBuf};

use crate::house::{self, Album, GroupState, Home, Library, Playlist, Target, Track, TrackRef};
use crate::model::*;
use crate::{now_ms, Core, Event, Job};

const SHARE: &str = "S:/Music";

/// The side of a piece of art, in pixels, when the caller allows more.
const ART_PX: u32 = 160;

/// A place in the content directory.
enum Node {
    Favourites,
    Playlists,
    Radio,
    Shares,
    Share,
    Artists,
    AlbumArtists,
    Albums,
    Tracks,
    Genres,
    Composers,
    /// An index into the favourites.
    Favourite(usize),
    Playlist(u32),
    Station(String),
    Artist(String),
    AlbumArtist(String),
    Album(String),
    Track(TrackRef),
    Genre(String),
    Composer(String),
}

/// What playing an item starts.
enum Play {
    Station(String),
    Tracks(Vec<TrackRef>),
}

fn track_artist<'a>(album: &'a Album, track: &'a Track) -> &'a str {
    track.artist.as_deref().unwrap_or(&album.artist)
}

fn track_composer<'a>(album: &'a Album, track: &'a Track) -> Option<&'a str> {
    track.composer.as_deref().or(album.composer.as_deref())
}

/// The order of an alphabetical list: titles that do not start with a letter first ("#"), then
/// by title, ignoring case.
fn sort_key(title: &str) -> (bool, String) {
    let lower = title.to_lowercase();
    (lower.chars().next().is_some_and(char::is_alphabetic), lower)
}

fn sorted<T>(mut items: Vec<T>, title: impl Fn(&T) -> &str) -> Vec<T> {
    items.sort_by_cached_key(|i| sort_key(title(i)));
    items
}

fn playlist_by_number(library: &Library, number: u32) -> Option<&Playlist> {
    library.playlists.iter().find(|p| p.number == number)
}

/// Every track of the library, album by album.
fn all_tracks(library: &Library) -> impl Iterator<Item = (&Album, &Track, TrackRef)> {
    library.albums.iter().flat_map(|a| {
        a.tracks.iter().enumerate().map(move |(i, t)| {
            let r = TrackRef {
                album: a.id.clone(),
                number: i as u32 + 1,
            };
            (a, t, r)
        })
    })
}

fn album_tracks(album: &Album) -> impl Iterator<Item = TrackRef> + '_ {
    (1..=album.tracks.len() as u32).map(|number| TrackRef {
        album: album.id.clone(),
        number,
    })
}

/// Albums that hold a track by the artist.
fn albums_with_artist<'a>(library: &'a Library, artist: &str) -> Vec<&'a Album> {
    let albums = library
        .albums
        .iter()
        .filter(|a| a.tracks.iter().any(|t| track_artist(a, t) == artist));
    sorted(albums.collect(), |a| &a.title)
}

fn albums_by(library: &Library, keep: impl Fn(&Album) -> bool) -> Vec<&Album> {
    let albums = library.albums.iter().filter(|a| keep(a));
    sorted(albums.collect(), |a| &a.title)
}

/// Tracks whose composer is `name`, by title.
fn composed_by(library: &Library, name: &str) -> Vec<TrackRef> {
    let tracks = all_tracks(library).filter(|(a, t, _)| track_composer(a, t) == Some(name));
    let tracks = sorted(tracks.collect(), |(_, t, _)| &t.title);
    tracks.into_iter().map(|(_, _, r)| r).collect()
}

/// Distinct names, alphabetical.
fn distinct<'a>(names: impl Iterator<Item = &'a str>) -> Vec<String> {
    let mut names: Vec<String> = names.map(str::to_string).collect();
    names.sort_by_cached_key(|n| sort_key(n));
    names.dedup();
    names
}

fn node(library: &Library, id: &str) -> Option<Node> {
    let node = match id {
        "FV:2" => Node::Favourites,
        "SQ:" => Node::Playlists,
        "R:0/0" => Node::Radio,
        "S:" => Node::Shares,
        SHARE => Node::Share,
        "A:ARTIST" => Node::Artists,
        "A:ALBUMARTIST" => Node::AlbumArtists,
        "A:ALBUM" => Node::Albums,
        "A:TRACKS" => Node::Tracks,
        "A:GENRE" => Node::Genres,
        "A:COMPOSER" => Node::Composers,
        _ => return child_node(library, id),
    };
    Some(node)
}

fn child_node(library: &Library, id: &str) -> Option<Node> {
    if let Some(n) = id.strip_prefix("FV:2/") {
        let index = n.parse::<usize>().ok()?.checked_sub(1)?;
        let favourite = library.favourites.get(index)?;
        library.target_title(&favourite.target)?;
        return Some(Node::Favourite(index));
    }
    if let Some(n) = id.strip_prefix("SQ:") {
        let number = n.parse().ok()?;
        playlist_by_number(library, number)?;
        return Some(Node::Playlist(number));
    }
    if let Some(station) = id.strip_prefix("R:0/0/") {
        library.station(station)?;
        return Some(Node::Station(station.to_string()));
    }
    let (segment, key) = id.strip_prefix("A:")?.split_once('/')?;
    let owned = key.to_string();
    Some(match segment {
        "ARTIST" if !albums_with_artist(library, key).is_empty() => Node::Artist(owned),
        "ALBUMARTIST" if library.albums.iter().any(|a| a.artist == key) => Node::AlbumArtist(owned),
        "ALBUM" if library.album(key).is_some() => Node::Album(owned),
        "TRACKS" => {
            let (album, number) = key.rsplit_once('/')?;
            let r = TrackRef {
                album: album.to_string(),
                number: number.parse().ok()?,
            };
            library.track(&r)?;
            Node::Track(r)
        }
        "GENRE"
            if library
                .albums
                .iter()
                .any(|a| a.genre.as_deref() == Some(key)) =>
        {
            Node::Genre(owned)
        }
        "COMPOSER" if !composed_by(library, key).is_empty() => Node::Composer(owned),
        _ => return None,
    })
}

fn container(id: String, parent_id: &str, title: &str, kind: ItemKind) -> BrowseItem {
    BrowseItem {
        id,
        parent_id: parent_id.to_string(),
        title: title.to_string(),
        subtitle: None,
        kind,
        art_key: None,
        playable: true,
        browsable: true,
        uri: None,
        metadata: None,
        queueable: true,
    }
}

fn artist_item(library: &Library, segment: &str, id: &str) -> BrowseItem {
    let name = library.artist_name(id).unwrap_or(id);
    container(format!("{segment}/{id}"), segment, name, ItemKind::Artist)
}

fn album_item(library: &Library, album: &Album, parent_id: &str) -> BrowseItem {
    BrowseItem {
        subtitle: library.artist_name(&album.artist).map(str::to_string),
        art_key: Some(house::art_key(&album.id)),
        uri: Some(house::target_uri(&Target::Album(album.id.clone()))),
        ..container(
            format!("A:ALBUM/{}", album.id),
            parent_id,
            &album.title,
            ItemKind::Album,
        )
    }
}

fn track_item(library: &Library, r: &TrackRef, parent_id: &str) -> Option<BrowseItem> {
    let (album, track) = library.track(r)?;
    Some(BrowseItem {
        id: format!("A:TRACKS/{}/{}", r.album, r.number),
        parent_id: parent_id.to_string(),
        title: track.title.clone(),
        subtitle: library.track_artist(album, track).map(str::to_string),
        kind: ItemKind::Track,
        art_key: Some(house::art_key(&album.id)),
        playable: true,
        browsable: false,
        uri: Some(house::track_uri(r)),
        metadata: None,
        queueable: true,
    })
}

fn playlist_item(playlist: &Playlist) -> BrowseItem {
    let art = playlist.tracks.first().map(|r| house::art_key(&r.album));
    let playable = !playlist.tracks.is_empty();
    BrowseItem {
        subtitle: Some(match playlist.tracks.len() {
            1 => "1 track".to_string(),
            n => format!("{n} tracks"),
        }),
        art_key: art,
        uri: Some(house::target_uri(&Target::Playlist(playlist.id.clone()))),
        playable,
        queueable: playable,
        ..container(
            format!("SQ:{}", playlist.number),
            "SQ:",
            &playlist.title,
            ItemKind::Playlist,
        )
    }
}

fn station_item(station: &house::Station) -> BrowseItem {
    BrowseItem {
        id: format!("R:0/0/{}", station.id),
        parent_id: "R:0/0".to_string(),
        title: station.title.clone(),
        subtitle: station.description.clone(),
        kind: ItemKind::Radio,
        art_key: Some(format!("web:{}", station.id)),
        playable: true,
        browsable: false,
        uri: Some(house::target_uri(&Target::Radio(station.id.clone()))),
        metadata: None,
        queueable: false,
    }
}

/// A favourite shows as what it points to, under its own title; it plays and does not open.
fn favourite_item(library: &Library, index: usize) -> Option<BrowseItem> {
    let favourite = library.favourites.get(index)?;
    let target = match &favourite.target {
        Target::Album(id) => album_item(library, library.album(id)?, "FV:2"),
        Target::Track(r) => track_item(library, r, "FV:2")?,
        Target::Radio(id) => station_item(library.station(id)?),
        Target::Playlist(id) => playlist_item(library.playlist(id)?),
    };
    Some(BrowseItem {
        id: format!("FV:2/{}", index + 1),
        parent_id: "FV:2".to_string(),
        title: favourite.title.clone(),
        kind: ItemKind::Favourite,
        browsable: false,
        ..target
    })
}

fn tracks_of(library: &Library, tracks: &[TrackRef], parent_id: &str) -> Vec<BrowseItem> {
    tracks
        .iter()
        .filter_map(|r| track_item(library, r, parent_id))
        .collect()
}

fn albums_of(library: &Library, albums: &[&Album], parent_id: &str) -> Vec<BrowseItem> {
    albums
        .iter()
        .map(|a| album_item(library, a, parent_id))
        .collect()
}

fn not_container(id: &str) -> LocoError {
    LocoError::UpnpFault(710, format!("\"{id}\" is not a container"))
}

/// The entries of a container, in the order they are shown.
fn children(library: &Library, id: &str) -> Result<Vec<BrowseItem>, LocoError> {
    let node = node(library, id).ok_or_else(|| LocoError::NotFound(id.to_string()))?;
    Ok(match node {
        Node::Favourites => (0..library.favourites.len())
            .filter_map(|i| favourite_item(library, i))
            .collect(),
        Node::Playlists => {
            let items = library.playlists.iter().map(playlist_item);
            sorted(items.collect(), |i| &i.title)
        }
        Node::Radio => library.stations.iter().map(station_item).collect(),
        Node::Shares if library.albums.is_empty() => Vec::new(),
        Node::Shares => vec![container(
            SHARE.to_string(),
            "S:",
            "Music",
            ItemKind::Folder,
        )],
        Node::Share | Node::Albums => albums_of(library, &albums_by(library, |_| true), id),
        Node::Artists => {
            let artists = library
                .artists
                .iter()
                .filter(|a| !albums_with_artist(library, &a.id).is_empty())
                .map(|a| artist_item(library, "A:ARTIST", &a.id));
            sorted(artists.collect(), |i| &i.title)
        }
        Node::AlbumArtists => {
            let artists = library
                .artists
                .iter()
                .filter(|a| library.albums.iter().any(|b| b.artist == a.id))
                .map(|a| artist_item(library, "A:ALBUMARTIST", &a.id));
            sorted(artists.collect(), |i| &i.title)
        }
        Node::Tracks => {
            let tracks = all_tracks(library).filter_map(|(_, _, r)| track_item(library, &r, id));
            sorted(tracks.collect(), |i| &i.title)
        }
        Node::Genres => distinct(library.albums.iter().filter_map(|a| a.genre.as_deref()))
            .iter()
            .map(|g| container(format!("A:GENRE/{g}"), id, g, ItemKind::Genre))
            .collect(),
        Node::Composers => {
            let names = all_tracks(library).filter_map(|(a, t, _)| track_composer(a, t));
            distinct(names)
                .iter()
                .map(|c| container(format!("A:COMPOSER/{c}"), id, c, ItemKind::Composer))
                .collect()
        }
        Node::Playlist(number) => {
            let playlist = playlist_by_number(library, number).expect("checked by node");
            tracks_of(library, &playlist.tracks, id)
        }
        Node::Artist(artist) => albums_of(library, &albums_with_artist(library, &artist), id),
        Node::AlbumArtist(artist) => {
            albums_of(library, &albums_by(library, |a| a.artist == artist), id)
        }
        Node::Album(album) => {
            let album = library.album(&album).expect("checked by node");
            tracks_of(library, &album_tracks(album).collect::<Vec<_>>(), id)
        }
        Node::Genre(genre) => {
            let albums = albums_by(library, |a| a.genre.as_deref() == Some(genre.as_str()));
            albums_of(library, &albums, id)
        }
        Node::Composer(name) => tracks_of(library, &composed_by(library, &name), id),
        Node::Favourite(_) | Node::Station(_) | Node::Track(_) => return Err(not_container(id)),
    })
}

/// What playing the item with this id starts.
fn playable(library: &Library, id: &str) -> Result<Play, LocoError> {
    let node = node(library, id).ok_or_else(|| LocoError::NotFound(id.to_string()))?;
    let tracks: Vec<TrackRef> = match node {
        Node::Station(station) => return Ok(Play::Station(station)),
        Node::Favourite(index) => match &library.favourites[index].target {
            Target::Radio(station) => return Ok(Play::Station(station.clone())),
            Target::Track(r) => vec![r.clone()],
            Target::Album(album) => album_tracks(library.album(album).expect("checked")).collect(),
            Target::Playlist(p) => library.playlist(p).expect("checked").tracks.clone(),
        },
        Node::Playlist(number) => playlist_by_number(library, number)
            .expect("checked by node")
            .tracks
            .clone(),
        Node::Track(r) => vec![r],
        Node::Share => albums_by(library, |_| true)
            .into_iter()
            .flat_map(album_tracks)
            .collect(),
        Node::Artist(artist) => all_tracks(library)
            .filter(|(a, t, _)| track_artist(a, t) == artist)
            .map(|(_, _, r)| r)
            .collect(),
        Node::AlbumArtist(artist) => albums_by(library, |a| a.artist == artist)
            .into_iter()
            .flat_map(album_tracks)
            .collect(),
        Node::Album(album) => album_tracks(library.album(&album).expect("checked")).collect(),
        Node::Genre(genre) => albums_by(library, |a| a.genre.as_deref() == Some(genre.as_str()))
            .into_iter()
            .flat_map(album_tracks)
            .collect(),
        Node::Composer(name) => composed_by(library, &name),
        _ => {
            return Err(LocoError::NotPlayable(format!(
                "\"{id}\" is a list to open, not something to play"
            )))
        }
    };
    if tracks.is_empty() {
        return Err(LocoError::NotPlayable(format!("\"{id}\" holds no tracks")));
    }
    Ok(Play::Tracks(tracks))
}

/// The part of a list of `total` entries that a page from `start` of `count` covers; a count of
/// 0 asks for the rest.
fn window(total: usize, start: u32, count: u32) -> std::ops::Range<usize> {
    let start = (start as usize).min(total);
    let end = match count {
        0 => total,
        n => start.saturating_add(n as usize).min(total),
    };
    start..end
}

fn home<'a>(state: &'a crate::State, household_id: &str) -> Result<&'a Home, LocoError> {
    Ok(&state.homes[state.home_index(household_id)?])
}

pub fn browse(
    core: &Core,
    household_id: &str,
    object_id: &str,
    start: u32,
    count: u32,
) -> Result<BrowsePage, LocoError> {
    let state = core.state();
    let library = &home(&state, household_id)?.library;
    let mut items = children(library, object_id)?;
    let total = items.len() as u32;
    let range = window(items.len(), start, count);
    items.truncate(range.end);
    items.drain(..range.start);
    Ok(BrowsePage {
        items,
        start,
        total,
        update_id: library.update_id,
    })
}

/// The position (from 0) of the first entry filed under the letter, or of the entry that would
/// follow it; "#" files titles that do not start with a letter.
pub fn letter_index(
    core: &Core,
    household_id: &str,
    object_id: &str,
    letter: &str,
) -> Result<u32, LocoError> {
    let mut chars = letter.chars().flat_map(char::to_lowercase);
    let wanted = match (chars.next(), chars.next()) {
        _ if letter == "#" => None,
        (Some(c), None) if c.is_alphabetic() => Some(c),
        _ => {
            return Err(LocoError::UpnpFault(
                402,
                format!("\"{letter}\" is not a jump letter"),
            ))
        }
    };
    let state = core.state();
    let items = children(&home(&state, household_id)?.library, object_id)?;
    let Some(wanted) = wanted else { return Ok(0) };
    let index = items.iter().position(|i| {
        let (letter_first, title) = sort_key(&i.title);
        letter_first && title.chars().next().is_some_and(|c| c >= wanted)
    });
    Ok(index.unwrap_or(items.len()) as u32)
}

/// Artists, albums and tracks whose names hold the term, ignoring case.
pub fn search(core: &Core, household_id: &str, term: &str) -> Result<SearchResults, LocoError> {
    let state = core.state();
    let library = &home(&state, household_id)?.library;
    let term = term.trim().to_lowercase();
    let matches = |title: &str| title.to_lowercase().contains(&term);
    let pick = |id: &str| {
        let mut items = children(library, id).unwrap_or_default();
        items.retain(|i| matches(&i.title));
        items
    };
    Ok(SearchResults {
        artists: pick("A:ARTIST"),
        albums: pick("A:ALBUM"),
        tracks: pick("A:TRACKS"),
    })
}

// ---- the queue ---------------------------------------------------------------------------

/// A UpnpFault unless `position` (from 1) is in the group's queue.
fn check_position(position: u32, group: &GroupState) -> Result<(), LocoError> {
    if position >= 1 && position as usize <= group.queue.len() {
        return Ok(());
    }
    Err(LocoError::UpnpFault(
        701,
        format!(
            "there is no position {position} in a queue of {}",
            group.queue.len()
        ),
    ))
}

/// What a group plays, to tell whether an edit changed it.
fn sound(home: &Home, group: &GroupState) -> (TransportState, Option<NowPlaying>, u64, u64) {
    (
        group.transport,
        home.now_playing(group),
        group.position_ms,
        group.sampled_at_ms,
    )
}

/// Edits a group and reports it: GroupUpdated when what it plays changed, then QueueChanged
/// when `edit` says the queue changed.
fn change_group(
    core: &Core,
    group_id: &str,
    edit: impl FnOnce(&mut GroupState, &Library, u64) -> Result<bool, LocoError>,
) -> Result<(), LocoError> {
    let now = now_ms();
    let mut state = core.state();
    let (h, g) = state.group_index(group_id)?;
    let home = &state.homes[h];
    let coordinator = home.found_members(&home.groups[g], &state.found)[0]
        .id
        .clone();
    let mut group = home.groups[g].clone();
    let queue_changed = edit(&mut group, &home.library, now)?;
    let changed = sound(home, &group) != sound(home, &home.groups[g]);
    state.homes[h].groups[g] = group;
    let mut events = Vec::new();
    if changed {
        events.extend(state.read_group(h, g, now));
    }
    if queue_changed {
        let home = &mut state.homes[h];
        home.groups[g].queue_update = home.groups[g].queue_update.wrapping_add(1);
        events.push(Event::delta(StateDelta::QueueChanged(
            home.id.clone(),
            coordinator,
        )));
    }
    drop(state);
    core.send(Job::Deliver(events));
    Ok(())
}

pub fn queue(core: &Core, group_id: &str, start: u32, count: u32) -> Result<QueuePage, LocoError> {
    let state = core.state();
    let (h, g) = state.group_index(group_id)?;
    let (library, group) = (&state.homes[h].library, &state.homes[h].groups[g]);
    let items = window(group.queue.len(), start, count)
        .map(|i| {
            let r = &group.queue[i];
            let position = i as u32 + 1;
            match library.track(r) {
                Some((album, track)) => QueueItem {
                    position,
                    title: track.title.clone(),
                    artist: library.track_artist(album, track).map(str::to_string),
                    album: Some(album.title.clone()),
                    duration_ms: Some(track.seconds as u64 * 1000),
                    art_key: Some(house::art_key(&album.id)),
                },
                None => QueueItem {
                    position,
                    title: house::track_uri(r),
                    artist: None,
                    album: None,
                    duration_ms: None,
                    art_key: None,
                },
            }
        })
        .collect();
    Ok(QueuePage {
        items,
        start,
        total: group.queue.len() as u32,
        update_id: group.queue_update,
    })
}

pub fn play_at(core: &Core, group_id: &str, position: u32) -> Result<(), LocoError> {
    change_group(core, group_id, |group, _, now| {
        check_position(position, group)?;
        group.play_at(position, now);
        Ok(false)
    })
}

/// Moves the entry at `from` so that it ends up at `to` (both from 1).
pub fn move_track(core: &Core, group_id: &str, from: u32, to: u32) -> Result<(), LocoError> {
    change_group(core, group_id, |group, _, _| {
        check_position(from, group)?;
        check_position(to, group)?;
        let track = group.queue.remove(from as usize - 1);
        group.queue.insert(to as usize - 1, track);
        group.current = group.current.map(|c| match c {
            c if c == from => to,
            c if from < c && c <= to => c - 1,
            c if to <= c && c < from => c + 1,
            c => c,
        });
        Ok(from != to)
    })
}

/// Removes an entry; removing the current one goes on with the entry after it.
pub fn remove_track(core: &Core, group_id: &str, position: u32) -> Result<(), LocoError> {
    change_group(core, group_id, |group, _, now| {
        check_position(position, group)?;
        group.queue.remove(position as usize - 1);
        match group.current {
            Some(c) if c > position => group.current = Some(c - 1),
            Some(c) if c == position => {
                if position as usize > group.queue.len() {
                    group.current = None;
                }
                if group.source == SourceKind::Queue {
                    group.position_ms = 0;
                    group.sampled_at_ms = now;
                    if group.current.is_none() {
                        group.transport = TransportState::Stopped;
                    }
                }
            }
            _ => {}
        }
        Ok(true)
    })
}

pub fn clear(core: &Core, group_id: &str) -> Result<(), LocoError> {
    change_group(core, group_id, |group, _, now| {
        group.queue.clear();
        group.current = None;
        if group.source == SourceKind::Queue {
            group.transport = TransportState::Stopped;
            group.position_ms = 0;
            group.sampled_at_ms = now;
        }
        Ok(true)
    })
}

/// Plays an item: a station plays direct; anything else goes through the queue as `action` says.
pub fn play_item(
    core: &Core,
    group_id: &str,
    item: &BrowseItem,
    action: PlayAction,
) -> Result<(), LocoError> {
    change_group(core, group_id, |group, library, now| {
        let tracks = match playable(library, &item.id)? {
            Play::Station(station) => {
                group.source = SourceKind::Radio;
                group.station = Some(station);
                group.transport = TransportState::Playing;
                group.position_ms = 0;
                group.sampled_at_ms = now;
                return Ok(false);
            }
            Play::Tracks(tracks) => tracks,
        };
        if action == PlayAction::ReplaceQueue {
            group.queue.clear();
        }
        // Play Now and Play Next go after the current entry, or to the end when there is none.
        let current = group.current.filter(|&c| c as usize <= group.queue.len());
        let at = match action {
            PlayAction::PlayNow | PlayAction::PlayNext => {
                current.map_or(group.queue.len(), |c| c as usize)
            }
            PlayAction::AddToEnd | PlayAction::ReplaceQueue => group.queue.len(),
        };
        group.queue.splice(at..at, tracks);
        if matches!(action, PlayAction::PlayNow | PlayAction::ReplaceQueue) {
            group.play_at(at as u32 + 1, now);
        }
        Ok(true)
    })
}

/// Reports a change to the saved playlists.
fn playlists_changed(home: &mut Home) -> Event {
    home.library.update_id = home.library.update_id.wrapping_add(1);
    Event::delta(StateDelta::ContentChanged(
        home.id.clone(),
        "SQ:".to_string(),
    ))
}

/// Saves the group's queue as a new playlist.
pub fn save(core: &Core, group_id: &str, title: &str) -> Result<(), LocoError> {
    let mut state = core.state();
    let (h, g) = state.group_index(group_id)?;
    let home = &mut state.homes[h];
    let number = home
        .library
        .playlists
        .iter()
        .map(|p| p.number)
        .max()
        .unwrap_or(0)
        + 1;
    let playlist = Playlist {
        id: format!("saved-{number}"),
        number,
        title: title.to_string(),
        tracks: home.groups[g].queue.clone(),
    };
    home.library.playlists.push(playlist);
    let event = playlists_changed(home);
    drop(state);
    core.send(Job::Deliver(vec![event]));
    Ok(())
}

pub fn delete_playlist(core: &Core, household_id: &str, object_id: &str) -> Result<(), LocoError> {
    let mut state = core.state();
    let h = state.home_index(household_id)?;
    let home = &mut state.homes[h];
    let number = match node(&home.library, object_id) {
        Some(Node::Playlist(number)) => number,
        _ => return Err(LocoError::NotFound(object_id.to_string())),
    };
    home.library.playlists.retain(|p| p.number != number);
    let event = playlists_changed(home);
    drop(state);
    core.send(Job::Deliver(vec![event]));
    Ok(())
}

// ---- alarms and the clock ----------------------------------------------------------------

pub fn alarms(core: &Core, household_id: &str) -> Result<Vec<Alarm>, LocoError> {
    Ok(home(&core.state(), household_id)?.alarms.clone())
}

/// Changes an alarm, or adds one with a new id when its id is ""; gives the alarm's id.
pub fn upsert_alarm(core: &Core, household_id: &str, alarm: Alarm) -> Result<String, LocoError> {
    let mut state = core.state();
    let h = state.home_index(household_id)?;
    let home = &mut state.homes[h];
    if home.player(&alarm.room_id).is_none() {
        return Err(LocoError::NotFound(alarm.room_id));
    }
    if !house::is_clock_time(&alarm.start_time) || !house::is_clock_time(&alarm.duration) {
        return Err(LocoError::UpnpFault(
            402,
            "alarm times are HH:MM:SS".to_string(),
        ));
    }
    let id = if alarm.id.is_empty() {
        let last = home
            .alarms
            .iter()
            .filter_map(|a| a.id.parse::<u32>().ok())
            .max();
        let id = (last.unwrap_or(0) + 1).to_string();
        home.alarms.push(Alarm {
            id: id.clone(),
            ..alarm
        });
        id
    } else {
        let Some(slot) = home.alarms.iter_mut().find(|a| a.id == alarm.id) else {
            return Err(LocoError::NotFound(alarm.id));
        };
        *slot = alarm;
        slot.id.clone()
    };
    let event = Event::delta(StateDelta::AlarmsChanged(home.id.clone()));
    drop(state);
    core.send(Job::Deliver(vec![event]));
    Ok(id)
}

pub fn delete_alarm(core: &Core, household_id: &str, alarm_id: &str) -> Result<(), LocoError> {
    let mut state = core.state();
    let h = state.home_index(household_id)?;
    let home = &mut state.homes[h];
    let count = home.alarms.len();
    home.alarms.retain(|a| a.id != alarm_id);
    if home.alarms.len() == count {
        return Err(LocoError::NotFound(alarm_id.to_string()));
    }
    let event = Event::delta(StateDelta::AlarmsChanged(home.id.clone()));
    drop(state);
    core.send(Job::Deliver(vec![event]));
    Ok(())
}

/// "YYYY-MM-DD HH:MM:SS" for seconds since the Unix epoch.
fn clock_text(seconds: i64) -> String {
    // Days to a civil date, after Howard Hinnant's civil_from_days.
    let z = seconds.div_euclid(86_400) + 719_468;
    let time = seconds.rem_euclid(86_400);
    let era = z.div_euclid(146_097);
    let doe = z.rem_euclid(146_097);
    let yoe = (doe - doe / 1460 + doe / 36_524 - doe / 146_096) / 365;
    let doy = doe - (365 * yoe + yoe / 4 - yoe / 100);
    let mp = (5 * doy + 2) / 153;
    let day = doy - (153 * mp + 2) / 5 + 1;
    let month = if mp < 10 { mp + 3 } else { mp - 9 };
    let year = yoe + era * 400 + (month <= 2) as i64;
    format!(
        "{year:04}-{month:02}-{day:02} {:02}:{:02}:{:02}",
        time / 3600,
        time / 60 % 60,
        time % 60
    )
}

/// Now, as the household's speakers tell it.
pub fn clock(core: &Core, household_id: &str) -> Result<SpeakerClock, LocoError> {
    let offset = home(&core.state(), household_id)?.utc_offset_minutes;
    let utc = (now_ms() / 1000) as i64;
    Ok(SpeakerClock {
        local_time: clock_text(utc + offset as i64 * 60),
        utc_time: clock_text(utc),
        utc_offset_minutes: offset,
    })
}

// ---- album art ---------------------------------------------------------------------------

fn art_dir(core: &Core) -> Option<PathBuf> {
    let dir = core.config.cache_dir.trim();
    (!dir.is_empty()).then(|| Path::new(dir).join("art"))
}

fn io(error: std::io::Error) -> LocoError {
    LocoError::Io(error.to_string())
}

/// A blank, uncompressed 24-bit BMP image of `side` by `side` pixels.
fn blank_bmp(side: u32) -> Vec<u8> {
    let row = (side * 3).div_ceil(4) * 4;
    let size = 54 + row * side;
    let mut bytes = Vec::with_capacity(size as usize);
    bytes.extend_from_slice(b"BM");
    for value in [size, 0, 54, 40, side, side] {
        bytes.extend_from_slice(&value.to_le_bytes());
    }
    bytes.extend_from_slice(&1u16.to_le_bytes());
    bytes.extend_from_slice(&24u16.to_le_bytes());
    for value in [0, row * side, 2835, 2835, 0, 0] {
        bytes.extend_from_slice(&value.to_le_bytes());
    }
    bytes.resize(size as usize, 0xd8);
    bytes
}

/// The art of an album ("art:<album id>") or, while internet art is on, of a station
/// ("web:<station id>"): a blank placeholder of at most `max_px` pixels a side (0: no limit),
/// kept in the cache folder.
pub fn fetch_art(core: &Core, art_key: &str, max_px: u32) -> Result<Vec<u8>, LocoError> {
    let known = {
        let state = core.state();
        let libraries = || state.homes.iter().map(|h| &h.library);
        match art_key.split_once(':') {
            Some(("art", id)) => libraries().any(|l| l.album(id).is_some()),
            Some(("web", id)) => state.internet_art && libraries().any(|l| l.station(id).is_some()),
            _ => false,
        }
    };
    if !known {
        return Err(LocoError::NotFound(art_key.to_string()));
    }
    let side = match max_px {
        0 => ART_PX,
        n => n.min(ART_PX),
    };
    let image = blank_bmp(side);
    let dir = art_dir(core).ok_or_else(|| LocoError::Io("no cache folder is set".to_string()))?;
    fs::create_dir_all(&dir).map_err(io)?;
    let name: String = art_key
        .chars()
        .map(|c| {
            if c.is_ascii_alphanumeric() || c == '-' {
                c
            } else {
                '_'
            }
        })
        .collect();
    fs::write(dir.join(format!("{name}-{side}.bmp")), &image).map_err(io)?;
    Ok(image)
}

fn folder_bytes(dir: &Path) -> u64 {
    let Ok(entries) = fs::read_dir(dir) else {
        return 0;
    };
    entries
        .flatten()
        .map(|e| match e.metadata() {
            Ok(m) if m.is_dir() => folder_bytes(&e.path()),
            Ok(m) => m.len(),
            Err(_) => 0,
        })
        .sum()
}

pub fn art_cache_bytes(core: &Core) -> u64 {
    art_dir(core).map_or(0, |dir| folder_bytes(&dir))
}

pub fn clear_art_cache(core: &Core) -> Result<(), LocoError> {
    match art_dir(core).map(fs::remove_dir_all) {
        Some(Err(e)) if e.kind() != std::io::ErrorKind::NotFound => Err(io(e)),
        _ => Ok(()),
    }
}
