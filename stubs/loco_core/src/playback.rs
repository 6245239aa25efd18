//! Playback and control: transport, play modes, volume and mute, grouping, the sleep timer and the
//! line-in and TV inputs. Each command changes the households and gives the listener calls that
//! report it; `command` delivers them once the state lock is released.
//!
//! Next and Previous step through the queue in order (shuffle is only reported), wrapping round
//! when the group repeats all. A room marked offline in the data file ignores grouping commands.

use std::collections::HashSet;
use std::panic::{catch_unwind, AssertUnwindSafe};
use std::time::Duration;

use crate::house::{GroupState, Home};
use crate::model::*;
use crate::{now_ms, Core, Event, Job, State};

type Events = Result<Vec<Event>, LocoError>;

/// Runs a command on the state and hands the events it gives to the worker, after the lock is
/// released.
pub fn command(core: &Core, run: impl FnOnce(&mut State, u64) -> Events) -> Result<(), LocoError> {
    let mut state = core.state();
    let events = run(&mut state, now_ms())?;
    drop(state);
    core.send(Job::Deliver(events));
    Ok(())
}

impl GroupState {
    /// The sleep timer as sampled at `now`: the seconds left, counted down in whole seconds from
    /// the last sample, and the time they were left at.
    pub fn sleep_at(&self, now: u64) -> (Option<u32>, u64) {
        match self.sleep_remaining_s {
            None => (None, self.sleep_sampled_at_ms),
            Some(left) => {
                let passed = (now.saturating_sub(self.sleep_sampled_at_ms) / 1000).min(left as u64);
                (
                    Some(left - passed as u32),
                    self.sleep_sampled_at_ms + passed * 1000,
                )
            }
        }
    }

    fn sleep_deadline(&self) -> Option<u64> {
        self.sleep_remaining_s
            .map(|left| self.sleep_sampled_at_ms + left as u64 * 1000)
    }

    fn is_playing(&self) -> bool {
        matches!(
            self.transport,
            TransportState::Playing | TransportState::Transitioning
        )
    }
}

impl Core {
    /// Pauses every group whose sleep timer has run out; gives the time until the next one runs
    /// out, if one is set. Runs on the worker.
    fn end_sleep_timers(&self) -> Option<Duration> {
        let now = now_ms();
        let mut state = self.state();
        let mut events = Vec::new();
        let mut next: Option<u64> = None;
        for h in 0..state.homes.len() {
            for g in 0..state.homes[h].groups.len() {
                match state.homes[h].groups[g].sleep_deadline() {
                    Some(deadline) if deadline <= now => {
                        let home = &mut state.homes[h];
                        settle(home, g, now);
                        let group = &mut home.groups[g];
                        if group.is_playing() {
                            group.transport = TransportState::PausedPlayback;
                        }
                        group.sleep_remaining_s = None;
                        group.sleep_sampled_at_ms = now;
                        events.extend(state.read_group(h, g, now));
                    }
                    Some(deadline) => next = Some(next.map_or(deadline, |n| n.min(deadline))),
                    None => {}
                }
            }
        }
        drop(state);
        for event in events {
            self.deliver(event);
        }
        next.map(|deadline| Duration::from_millis(deadline - now))
    }

    /// `end_sleep_timers`, kept from failing the worker.
    pub(crate) fn sleep_check(&self) -> Option<Duration> {
        catch_unwind(AssertUnwindSafe(|| self.end_sleep_timers())).unwrap_or(None)
    }
}

/// Stores the group's position as it is at `now`.
fn settle(home: &mut Home, g: usize, now: u64) {
    home.groups[g].position_ms = home.position_at(&home.groups[g], now);
    home.groups[g].sampled_at_ms = now;
}

/// Changes a group, its position first brought up to now, and gives the GroupUpdated that
/// reports it.
fn change(
    state: &mut State,
    id: &str,
    now: u64,
    edit: impl FnOnce(&mut Home, usize) -> Result<(), LocoError>,
) -> Events {
    let (h, g) = state.group_index(id)?;
    settle(&mut state.homes[h], g, now);
    edit(&mut state.homes[h], g)?;
    Ok(state.read_group(h, g, now).into_iter().collect())
}

// ---- transport ---------------------------------------------------------------------------

/// Starts or resumes what the group holds: the current queue entry (the first when there is
/// none), the station or the input.
fn start(group: &mut GroupState, now: u64) -> Result<(), LocoError> {
    let nothing = match group.source {
        SourceKind::Queue => group.queue.is_empty(),
        SourceKind::Radio => group.station.is_none(),
        SourceKind::LineIn | SourceKind::Tv => group.input.is_none(),
        SourceKind::Other => true,
    };
    if nothing {
        let reason = match group.source {
            SourceKind::Queue => "the queue is empty",
            _ => "there is nothing to play",
        };
        return Err(LocoError::NotPlayable(reason.to_string()));
    }
    let current = group
        .current
        .filter(|&c| c >= 1 && c as usize <= group.queue.len());
    if group.source == SourceKind::Queue && current.is_none() {
        group.play_at(1, now);
    } else {
        group.transport = TransportState::Playing;
    }
    Ok(())
}

fn suspend(group: &mut GroupState) {
    if group.is_playing() {
        group.transport = TransportState::PausedPlayback;
    }
}

pub fn play(state: &mut State, id: &str, now: u64) -> Events {
    change(state, id, now, |home, g| start(&mut home.groups[g], now))
}

pub fn pause(state: &mut State, id: &str, now: u64) -> Events {
    change(state, id, now, |home, g| {
        suspend(&mut home.groups[g]);
        Ok(())
    })
}

pub fn toggle_play_pause(state: &mut State, id: &str, now: u64) -> Events {
    change(state, id, now, |home, g| {
        let group = &mut home.groups[g];
        if group.is_playing() {
            suspend(group);
            Ok(())
        } else {
            start(group, now)
        }
    })
}

/// Moves one entry through the queue, keeping the transport: a paused group stays paused.
fn step(group: &mut GroupState, forward: bool, now: u64) -> Result<(), LocoError> {
    let len = match group.source {
        SourceKind::Queue => group.queue.len() as u32,
        _ => 0,
    };
    let current = group.current.unwrap_or(0);
    let to = if forward {
        current + 1
    } else {
        current.saturating_sub(1)
    };
    let to = match to {
        to if to >= 1 && to <= len => to,
        _ if len > 0 && group.play_mode.repeat == RepeatMode::All => {
            if forward {
                1
            } else {
                len
            }
        }
        _ => {
            let which = if forward { "next" } else { "previous" };
            return Err(LocoError::UpnpFault(
                701,
                format!("there is no {which} track"),
            ));
        }
    };
    let transport = group.transport;
    group.play_at(to, now);
    if !matches!(
        transport,
        TransportState::Playing | TransportState::Transitioning
    ) {
        group.transport = transport;
    }
    Ok(())
}

pub fn next(state: &mut State, id: &str, now: u64) -> Events {
    change(state, id, now, |home, g| {
        step(&mut home.groups[g], true, now)
    })
}

pub fn previous(state: &mut State, id: &str, now: u64) -> Events {
    change(state, id, now, |home, g| {
        step(&mut home.groups[g], false, now)
    })
}

pub fn seek(state: &mut State, id: &str, position_ms: u64, now: u64) -> Events {
    change(state, id, now, |home, g| {
        let duration = home
            .now_playing(&home.groups[g])
            .and_then(|n| n.duration_ms);
        let group = &mut home.groups[g];
        match duration {
            Some(end) if group.source == SourceKind::Queue && position_ms <= end => {
                group.position_ms = position_ms;
                group.sampled_at_ms = now;
                Ok(())
            }
            Some(_) if group.source == SourceKind::Queue => Err(LocoError::UpnpFault(
                711,
                format!("{position_ms} ms is past the end of the track"),
            )),
            _ => Err(LocoError::Unsupported("Seeking in this source".to_string())),
        }
    })
}

// ---- modes and the sleep timer -----------------------------------------------------------

pub fn set_play_mode(state: &mut State, id: &str, mode: PlayMode, now: u64) -> Events {
    change(state, id, now, |home, g| {
        home.groups[g].play_mode = mode;
        Ok(())
    })
}

pub fn set_crossfade(state: &mut State, id: &str, on: i8, now: u64) -> Events {
    change(state, id, now, |home, g| {
        home.groups[g].crossfade = on != 0;
        Ok(())
    })
}

/// Some(n) sets a timer of n minutes, None cancels it; one that runs out pauses the group.
pub fn set_sleep_timer(state: &mut State, id: &str, minutes: Option<u32>, now: u64) -> Events {
    change(state, id, now, |home, g| {
        let group = &mut home.groups[g];
        group.sleep_remaining_s = minutes.map(|m| m.saturating_mul(60));
        group.sleep_sampled_at_ms = now;
        Ok(())
    })
}

// ---- volume and mute ---------------------------------------------------------------------

fn fixed_volume() -> LocoError {
    LocoError::Unsupported("Volume control".to_string())
}

/// The found members of a group, as indices into the household's players.
fn members(home: &Home, g: usize, found: &HashSet<String>) -> Vec<usize> {
    home.groups[g]
        .members
        .iter()
        .filter(|m| found.contains(*m))
        .filter_map(|m| home.players.iter().position(|p| &p.id == m))
        .collect()
}

/// The index of the group a player is in.
fn group_of(home: &Home, player: &str) -> Option<usize> {
    home.groups
        .iter()
        .position(|g| g.members.iter().any(|m| m == player))
}

fn player_updated(home: &Home, p: usize) -> Event {
    Event::delta(StateDelta::PlayerUpdated(
        home.id.clone(),
        home.players[p].clone(),
    ))
}

/// Changes the members' volume or mute and gives a PlayerUpdated for each member that changed,
/// then the GroupUpdated, whose volume and mute follow the members.
fn change_members(
    state: &mut State,
    id: &str,
    now: u64,
    edit: impl FnOnce(&mut Home, &[usize]) -> Result<(), LocoError>,
) -> Events {
    let (h, g) = state.group_index(id)?;
    let found = members(&state.homes[h], g, &state.found);
    let before: Vec<Player> = found
        .iter()
        .map(|&p| state.homes[h].players[p].clone())
        .collect();
    edit(&mut state.homes[h], &found)?;
    let home = &state.homes[h];
    let mut events: Vec<Event> = found
        .iter()
        .zip(&before)
        .filter(|&(&p, old)| home.players[p] != *old)
        .map(|(&p, _)| player_updated(home, p))
        .collect();
    events.extend(state.read_group(h, g, now));
    Ok(events)
}

/// Shifts the adjustable members' volumes so that the group's volume, the rounded average of
/// all members, comes as near as it can to the volume `target` gives for the current one.
fn group_volume(state: &mut State, id: &str, now: u64, target: impl FnOnce(i32) -> i32) -> Events {
    change_members(state, id, now, |home, found| {
        let players = &mut home.players;
        if found.iter().all(|&p| players[p].capabilities.fixed_volume) {
            return Err(fixed_volume());
        }
        let shifted = |d: i32| -> Vec<i32> {
            found
                .iter()
                .map(|&p| match &players[p] {
                    p if p.capabilities.fixed_volume => p.volume as i32,
                    p => (p.volume as i32 + d).clamp(0, 100),
                })
                .collect()
        };
        let n = found.len() as i32;
        let average = |volumes: &[i32]| (volumes.iter().sum::<i32>() + n / 2) / n;
        let target = target(average(&shifted(0))).clamp(0, 100);
        let best = (-100..=100)
            .min_by_key(|&d| ((average(&shifted(d)) - target).abs(), d.abs()))
            .unwrap_or(0);
        for (&p, volume) in found.iter().zip(shifted(best)) {
            players[p].volume = volume as u8;
        }
        Ok(())
    })
}

pub fn set_group_volume(state: &mut State, id: &str, volume: u8, now: u64) -> Events {
    group_volume(state, id, now, |_| volume as i32)
}

pub fn adjust_group_volume(state: &mut State, id: &str, delta: i8, now: u64) -> Events {
    group_volume(state, id, now, |current| current + delta as i32)
}

pub fn set_group_mute(state: &mut State, id: &str, muted: i8, now: u64) -> Events {
    change_members(state, id, now, |home, found| {
        for &p in found {
            home.players[p].muted = muted != 0;
        }
        Ok(())
    })
}

/// Changes one player and reports it, then the group it is in.
fn change_player(
    state: &mut State,
    id: &str,
    now: u64,
    edit: impl FnOnce(&mut Player) -> Result<(), LocoError>,
) -> Events {
    let (h, p) = state.player_index(id)?;
    edit(&mut state.homes[h].players[p])?;
    let mut events = vec![player_updated(&state.homes[h], p)];
    if let Some(g) = group_of(&state.homes[h], id) {
        events.extend(state.read_group(h, g, now));
    }
    Ok(events)
}

pub fn set_player_volume(state: &mut State, id: &str, volume: u8, now: u64) -> Events {
    change_player(state, id, now, |player| {
        if player.capabilities.fixed_volume {
            return Err(fixed_volume());
        }
        player.volume = volume.min(100);
        Ok(())
    })
}

pub fn set_player_mute(state: &mut State, id: &str, muted: i8, now: u64) -> Events {
    change_player(state, id, now, |player| {
        player.muted = muted != 0;
        Ok(())
    })
}

// ---- grouping ----------------------------------------------------------------------------

fn household_updated(state: &mut State, h: usize, now: u64) -> Vec<Event> {
    state.homes[h].updated_ms = now;
    let view = state.homes[h].view(&state.found, now);
    view.map(|v| Event::delta(StateDelta::HouseholdUpdated(v)))
        .into_iter()
        .collect()
}

fn online(home: &Home, player: &str) -> bool {
    home.player(player).is_some_and(|p| p.online)
}

/// Takes a player out of its group; a group left empty goes.
fn detach(home: &mut Home, player: &str) {
    if let Some(g) = group_of(home, player) {
        home.groups[g].members.retain(|m| m != player);
        if home.groups[g].members.is_empty() {
            home.groups.remove(g);
        }
    }
}

/// Moves a player into a new group of its own.
fn stand_alone(home: &mut Home, player: &str, now: u64) {
    detach(home, player);
    let mut group = GroupState::solo(player, now);
    group.seq = home.groups.iter().map(|g| g.seq).max().unwrap_or(0) + 1;
    home.groups.push(group);
}

/// Moves a player into the group that holds `member`.
fn join_group(home: &mut Home, player: &str, member: &str) {
    detach(home, player);
    if let Some(g) = group_of(home, member) {
        home.groups[g].members.push(player.to_string());
    }
}

/// The household of a player, which must be `h` when given.
fn home_of(state: &State, player: &str, h: Option<usize>) -> Result<usize, LocoError> {
    match state.player_index(player)? {
        (found, _) if h.is_none_or(|h| h == found) => Ok(found),
        _ => Err(LocoError::NotFound(player.to_string())),
    }
}

pub fn join(state: &mut State, player: &str, target: &str, now: u64) -> Events {
    let (h, g) = state.group_index(target)?;
    home_of(state, player, Some(h))?;
    let home = &state.homes[h];
    let lead = home.found_members(&home.groups[g], &state.found)[0]
        .id
        .clone();
    let home = &mut state.homes[h];
    if online(home, player) && !home.groups[g].members.iter().any(|m| m == player) {
        join_group(home, player, &lead);
    }
    Ok(household_updated(state, h, now))
}

pub fn leave(state: &mut State, player: &str, now: u64) -> Events {
    let h = home_of(state, player, None)?;
    let home = &mut state.homes[h];
    let alone = home.groups.iter().any(|g| g.members == [player]);
    if online(home, player) && !alone {
        stand_alone(home, player, now);
    }
    Ok(household_updated(state, h, now))
}

/// Makes `coordinator` lead a group of exactly `members` (it is kept whether listed or not).
pub fn set_group_members(
    state: &mut State,
    coordinator: &str,
    members: Vec<String>,
    now: u64,
) -> Events {
    let h = home_of(state, coordinator, None)?;
    for member in &members {
        home_of(state, member, Some(h))?;
    }
    let home = &mut state.homes[h];
    if online(home, coordinator) {
        let mut wanted = vec![coordinator.to_string()];
        for member in members {
            if !wanted.contains(&member) && online(home, &member) {
                wanted.push(member);
            }
        }
        if !home.groups.iter().any(|g| g.members[0] == coordinator) {
            stand_alone(home, coordinator, now);
        }
        let g = home.groups.iter().position(|g| g.members[0] == coordinator);
        let current = home.groups[g.expect("led above")].members.clone();
        for member in current.iter().filter(|m| !wanted.contains(m)) {
            if online(home, member) {
                stand_alone(home, member, now);
            }
        }
        for member in wanted.iter().filter(|m| !current.contains(m)) {
            join_group(home, member, coordinator);
        }
    }
    Ok(household_updated(state, h, now))
}

// ---- line-in and TV ----------------------------------------------------------------------

/// Plays a room's line-in or TV input (`kind` LineIn or Tv) on a group of its household.
pub fn play_input(state: &mut State, id: &str, room: &str, kind: SourceKind, now: u64) -> Events {
    let (h, _) = state.group_index(id)?;
    let (_, p) = state.player_index(room)?;
    home_of(state, room, Some(h))?;
    let caps = &state.homes[h].players[p].capabilities;
    let (has, feature) = match kind {
        SourceKind::Tv => (caps.tv_input, "TV"),
        _ => (caps.line_in, "Line-in"),
    };
    if !has {
        return Err(LocoError::Unsupported(feature.to_string()));
    }
    change(state, id, now, |home, g| {
        let group = &mut home.groups[g];
        group.source = kind;
        group.station = None;
        group.input = Some(room.to_string());
        group.position_ms = 0;
        group.sampled_at_ms = now;
        group.transport = TransportState::Playing;
        Ok(())
    })
}

/// What a group shows while it plays a room's input.
pub fn input_now_playing(home: &Home, group: &GroupState) -> Option<NowPlaying> {
    let room = home.player(group.input.as_deref()?)?;
    let (name, scheme) = match group.source {
        SourceKind::Tv => ("TV", "tv"),
        _ => ("Line-In", "line_in"),
    };
    Some(NowPlaying {
        title: format!("{} {name}", room.room_name),
        artist: None,
        album: None,
        station: None,
        duration_ms: None,
        art_key: None,
        uri: format!("loco:{scheme}:{}", room.id),
        queue_position: None,
    })
}
