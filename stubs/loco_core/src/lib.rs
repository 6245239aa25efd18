//! loco_core stand-in: a stand-in for the native engine and the speakers it drives. It simulates
//! households in memory, read from `household.txt` (embedded at build time) or from the file that
//! `LOCO_CORE_HOUSEHOLD` names, and it does not talk to any network.
//!
//! It exports the C ABI that the C# bindings (part 003 of the repo) call: buffers, call statuses,
//! contract version and checksums, the listener vtable, `core_start`, the core's methods, and
//! `loco_error_message`.

pub mod content;
pub mod house;
pub mod model;
pub mod playback;
pub mod wire;

use std::collections::{BTreeMap, HashSet};
use std::ffi::c_void;
use std::panic::{catch_unwind, AssertUnwindSafe};
use std::sync::atomic::{AtomicBool, AtomicPtr, AtomicU64, AtomicUsize, Ordering::SeqCst};
use std::sync::mpsc::{channel, Receiver, RecvTimeoutError, Sender};
use std::sync::{Arc, Condvar, Mutex, MutexGuard, OnceLock};
use std::thread::{self, ThreadId};
use std::time::{SystemTime, UNIX_EPOCH};

use house::{Home, HouseholdFile};
use model::*;
use wire::{Decode, Encode};

// ---- buffers and call statuses ----------------------------------------------------------

/// A byte buffer owned by this library's allocator (a `Vec<u8>` in raw parts).
#[repr(C)]
pub struct RustBuffer {
    pub capacity: u64,
    pub len: u64,
    pub data: *mut u8,
}

impl Default for RustBuffer {
    fn default() -> Self {
        RustBuffer {
            capacity: 0,
            len: 0,
            data: std::ptr::null_mut(),
        }
    }
}

impl RustBuffer {
    pub fn from_vec(bytes: Vec<u8>) -> Self {
        let mut bytes = std::mem::ManuallyDrop::new(bytes);
        RustBuffer {
            capacity: bytes.capacity() as u64,
            len: bytes.len() as u64,
            data: bytes.as_mut_ptr(),
        }
    }

    /// Takes the buffer back; a null buffer gives an empty vector.
    pub fn into_vec(self) -> Vec<u8> {
        if self.data.is_null() {
            return Vec::new();
        }
        let capacity = self.capacity as usize;
        unsafe { Vec::from_raw_parts(self.data, (self.len as usize).min(capacity), capacity) }
    }
}

#[repr(C)]
#[derive(Default)]
pub struct RustCallStatus {
    pub code: i8,
    pub error_buf: RustBuffer,
}

/// Why a call failed: a LocoError (status 1) or an unexpected error (status 2).
pub enum Failure {
    Loco(LocoError),
    Panic(String),
}

impl From<LocoError> for Failure {
    fn from(error: LocoError) -> Self {
        Failure::Loco(error)
    }
}

fn set_status(status: *mut RustCallStatus, code: i8, bytes: Vec<u8>) {
    if let Some(status) = unsafe { status.as_mut() } {
        status.code = code;
        status.error_buf = RustBuffer::from_vec(bytes);
    }
}

/// Runs `f`, turning a failure or a panic into the call status.
fn guarded<T: Default>(status: *mut RustCallStatus, f: impl FnOnce() -> Result<T, Failure>) -> T {
    match catch_unwind(AssertUnwindSafe(f)) {
        Ok(Ok(value)) => return value,
        Ok(Err(Failure::Loco(error))) => set_status(status, 1, wire::encode(&error)),
        Ok(Err(Failure::Panic(message))) => set_status(status, 2, message.into_bytes()),
        Err(panic) => {
            let message = panic
                .downcast_ref::<&str>()
                .map(|s| s.to_string())
                .or_else(|| panic.downcast_ref::<String>().cloned())
                .unwrap_or_else(|| "panic in loco_core".to_string());
            set_status(status, 2, message.into_bytes());
        }
    }
    T::default()
}

/// A top-level string argument: raw UTF-8.
fn text(buf: RustBuffer) -> Result<String, LocoError> {
    String::from_utf8(buf.into_vec())
        .map_err(|_| LocoError::Parse("a text argument is not UTF-8".to_string()))
}

/// A serialized argument.
fn arg<T: Decode>(buf: RustBuffer, what: &str) -> Result<T, LocoError> {
    wire::decode(&buf.into_vec()).map_err(|e| LocoError::Parse(format!("{what}: {e}")))
}

fn reply<T: Encode>(value: &T) -> RustBuffer {
    RustBuffer::from_vec(wire::encode(value))
}

fn lock<T>(mutex: &Mutex<T>) -> MutexGuard<'_, T> {
    mutex.lock().unwrap_or_else(|e| e.into_inner())
}

pub fn now_ms() -> u64 {
    SystemTime::now()
        .duration_since(UNIX_EPOCH)
        .map_or(0, |d| d.as_millis() as u64)
}

#[no_mangle]
pub extern "C" fn ffi_loco_core_rustbuffer_alloc(
    size: u64,
    status: *mut RustCallStatus,
) -> RustBuffer {
    guarded(status, || match usize::try_from(size) {
        Ok(n) if size <= i32::MAX as u64 => Ok(RustBuffer::from_vec(vec![0; n])),
        _ => Err(Failure::Panic(format!(
            "buffer of {size} bytes is too large"
        ))),
    })
}

#[no_mangle]
pub extern "C" fn ffi_loco_core_rustbuffer_free(buf: RustBuffer, status: *mut RustCallStatus) {
    guarded(status, || {
        drop(buf.into_vec());
        Ok(())
    })
}

#[no_mangle]
pub extern "C" fn ffi_loco_core_uniffi_contract_version() -> u32 {
    30
}

#[no_mangle]
pub extern "C" fn ffi_loco_model_uniffi_contract_version() -> u32 {
    30
}

macro_rules! checksums {
    ($($name:ident = $value:literal;)*) => {$(
        #[no_mangle]
        pub extern "C" fn $name() -> u16 {
            $value
        }
    )*};
}

checksums! {
    uniffi_loco_model_checksum_func_loco_error_message = 56049;
    uniffi_loco_core_checksum_func_core_start = 42647;
    uniffi_loco_core_checksum_method_lococore_adjust_group_volume = 31181;
    uniffi_loco_core_checksum_method_lococore_alarm_delete = 26857;
    uniffi_loco_core_checksum_method_lococore_alarm_upsert = 47058;
    uniffi_loco_core_checksum_method_lococore_alarms = 28149;
    uniffi_loco_core_checksum_method_lococore_art_cache_bytes = 37654;
    uniffi_loco_core_checksum_method_lococore_browse = 63822;
    uniffi_loco_core_checksum_method_lococore_browse_letter_index = 29245;
    uniffi_loco_core_checksum_method_lococore_clear_art_cache = 2866;
    uniffi_loco_core_checksum_method_lococore_delete_playlist = 55707;
    uniffi_loco_core_checksum_method_lococore_fetch_art = 24511;
    uniffi_loco_core_checksum_method_lococore_join = 9478;
    uniffi_loco_core_checksum_method_lococore_leave = 19294;
    uniffi_loco_core_checksum_method_lococore_network_changed = 17936;
    uniffi_loco_core_checksum_method_lococore_next = 23867;
    uniffi_loco_core_checksum_method_lococore_pause = 6634;
    uniffi_loco_core_checksum_method_lococore_play = 3093;
    uniffi_loco_core_checksum_method_lococore_play_item = 34889;
    uniffi_loco_core_checksum_method_lococore_play_line_in = 58931;
    uniffi_loco_core_checksum_method_lococore_play_tv = 14976;
    uniffi_loco_core_checksum_method_lococore_previous = 43175;
    uniffi_loco_core_checksum_method_lococore_queue = 11521;
    uniffi_loco_core_checksum_method_lococore_queue_clear = 51371;
    uniffi_loco_core_checksum_method_lococore_queue_move = 36135;
    uniffi_loco_core_checksum_method_lococore_queue_play_at = 33304;
    uniffi_loco_core_checksum_method_lococore_queue_remove = 1430;
    uniffi_loco_core_checksum_method_lococore_queue_save = 11622;
    uniffi_loco_core_checksum_method_lococore_rescan = 9943;
    uniffi_loco_core_checksum_method_lococore_search_library = 4503;
    uniffi_loco_core_checksum_method_lococore_seek = 44214;
    uniffi_loco_core_checksum_method_lococore_set_crossfade = 35238;
    uniffi_loco_core_checksum_method_lococore_set_focus = 18579;
    uniffi_loco_core_checksum_method_lococore_set_group_members = 52363;
    uniffi_loco_core_checksum_method_lococore_set_group_mute = 35980;
    uniffi_loco_core_checksum_method_lococore_set_group_volume = 65049;
    uniffi_loco_core_checksum_method_lococore_set_internet_art = 41901;
    uniffi_loco_core_checksum_method_lococore_set_play_mode = 19492;
    uniffi_loco_core_checksum_method_lococore_set_player_mute = 28409;
    uniffi_loco_core_checksum_method_lococore_set_player_volume = 49849;
    uniffi_loco_core_checksum_method_lococore_set_sleep_timer = 35673;
    uniffi_loco_core_checksum_method_lococore_shutdown = 45131;
    uniffi_loco_core_checksum_method_lococore_snapshot = 9519;
    uniffi_loco_core_checksum_method_lococore_speaker_clock = 39459;
    uniffi_loco_core_checksum_method_lococore_toggle_play_pause = 40979;
    uniffi_loco_core_checksum_method_corelistener_on_snapshot = 42148;
    uniffi_loco_core_checksum_method_corelistener_on_delta = 64856;
    uniffi_loco_core_checksum_method_corelistener_on_status = 22164;
}

// ---- the listener ----------------------------------------------------------------------

pub type ListenerMethod = extern "C" fn(u64, RustBuffer, *mut c_void, *mut RustCallStatus);

/// The listener's vtable as the bindings lay it out; it stays at a fixed address.
#[repr(C)]
pub struct ListenerVTable {
    pub free: Option<extern "C" fn(u64)>,
    pub clone: Option<extern "C" fn(u64) -> u64>,
    pub on_snapshot: Option<ListenerMethod>,
    pub on_delta: Option<ListenerMethod>,
    pub on_status: Option<ListenerMethod>,
}

static VTABLE: AtomicPtr<ListenerVTable> = AtomicPtr::new(std::ptr::null_mut());

fn vtable() -> Option<&'static ListenerVTable> {
    unsafe { VTABLE.load(SeqCst).as_ref() }
}

#[no_mangle]
pub extern "C" fn uniffi_loco_core_fn_init_callback_vtable_corelistener(
    vtable: *const ListenerVTable,
) {
    VTABLE.store(vtable as *mut ListenerVTable, SeqCst);
}

/// A listener call, already encoded.
pub enum Event {
    Snapshot(Vec<u8>),
    Delta(Vec<u8>),
    Status(Vec<u8>),
}

impl Event {
    pub fn status(status: CoreStatus) -> Self {
        Event::Status(wire::encode(&status))
    }

    pub fn delta(delta: StateDelta) -> Self {
        Event::Delta(wire::encode(&delta))
    }
}

// ---- the core --------------------------------------------------------------------------

/// The state behind one core handle.
pub struct State {
    pub homes: Vec<Home>,
    /// Ids of the players the last search found.
    pub found: HashSet<String>,
    pub focus: Option<String>,
    pub internet_art: bool,
    pub stopped: bool,
    /// A listener call is in progress.
    pub calling: bool,
}

impl State {
    /// Households as the found players show them.
    pub fn households(&self, now: u64) -> Vec<Household> {
        self.homes
            .iter()
            .filter_map(|h| h.view(&self.found, now))
            .collect()
    }

    /// The index of a household with at least one found player.
    pub fn home_index(&self, id: &str) -> Result<usize, LocoError> {
        self.homes
            .iter()
            .position(|h| h.id == id && h.players.iter().any(|p| self.found.contains(&p.id)))
            .ok_or_else(|| LocoError::NotFound(id.to_string()))
    }

    /// The indices (household, player) of a found player.
    pub fn player_index(&self, id: &str) -> Result<(usize, usize), LocoError> {
        if self.found.contains(id) {
            for (h, home) in self.homes.iter().enumerate() {
                if let Some(p) = home.players.iter().position(|p| p.id == id) {
                    return Ok((h, p));
                }
            }
        }
        Err(LocoError::NotFound(id.to_string()))
    }

    /// Samples the group's position now, as a fresh read from its speakers would, and gives the
    /// GroupUpdated that reports it.
    pub fn read_group(&mut self, h: usize, g: usize, now: u64) -> Option<Event> {
        let home = &mut self.homes[h];
        let view = home.group_view(&home.groups[g], &self.found, now)?;
        home.groups[g].position_ms = view.position_ms;
        home.groups[g].sampled_at_ms = now;
        let view = Group { position_sampled_at_ms: now, ..view };
        Some(Event::delta(StateDelta::GroupUpdated(home.id.clone(), view)))
    }

    /// The indices (household, group) of the group whose shown coordinator or group id is `id`.
    pub fn group_index(&self, id: &str) -> Result<(usize, usize), LocoError> {
        for (h, home) in self.homes.iter().enumerate() {
            for (g, group) in home.groups.iter().enumerate() {
                if let Some(coordinator) = home.found_members(group, &self.found).first() {
                    if coordinator.id == id || house::group_id(&coordinator.id, group.seq) == id {
                        return Ok((h, g));
                    }
                }
            }
        }
        Err(LocoError::NotFound(id.to_string()))
    }
}

enum Job {
    Discover,
    /// Listener calls that a command caused, made from the worker so they keep their order.
    Deliver(Vec<Event>),
}

pub struct Core {
    pub config: CoreConfig,
    /// The household file says this computer may not reach the local network.
    local_network_denied: bool,
    listener: u64,
    state: Mutex<State>,
    /// Signalled when `calling` or `stopped` changes.
    changed: Condvar,
    jobs: Mutex<Option<Sender<Job>>>,
    worker: OnceLock<ThreadId>,
    handles: AtomicUsize,
    listener_freed: AtomicBool,
}

impl Core {
    fn start(config: CoreConfig, listener: u64) -> Result<u64, LocoError> {
        let now = now_ms();
        let file = load_household_file(now)?;
        let (sender, receiver) = channel();
        let core = Arc::new(Core {
            state: Mutex::new(State {
                homes: file.homes,
                found: HashSet::new(),
                focus: None,
                internet_art: config.internet_art,
                stopped: false,
                calling: false,
            }),
            config,
            local_network_denied: file.local_network_denied,
            listener,
            changed: Condvar::new(),
            jobs: Mutex::new(Some(sender)),
            worker: OnceLock::new(),
            handles: AtomicUsize::new(0),
            listener_freed: AtomicBool::new(false),
        });
        let worker = Arc::clone(&core);
        let thread = thread::Builder::new()
            .name("loco_core".to_string())
            .spawn(move || worker.run(receiver))
            .map_err(|e| LocoError::Io(format!("cannot start the engine thread: {e}")))?;
        let _ = core.worker.set(thread.thread().id());
        core.send(Job::Discover);
        Ok(register(core))
    }

    fn send(&self, job: Job) {
        if let Some(jobs) = lock(&self.jobs).as_ref() {
            let _ = jobs.send(job);
        }
    }

    fn run(&self, jobs: Receiver<Job>) {
        loop {
            // A sleep timer that runs out pauses its group; the wait ends when the next one does.
            let job = match self.sleep_check() {
                Some(wait) => match jobs.recv_timeout(wait) {
                    Err(RecvTimeoutError::Timeout) => continue,
                    job => job.ok(),
                },
                None => jobs.recv().ok(),
            };
            let Some(job) = job else { break };
            let done = catch_unwind(AssertUnwindSafe(|| match job {
                Job::Discover => self.discover(),
                Job::Deliver(events) => events.into_iter().for_each(|e| self.deliver(e)),
            }));
            if done.is_err() {
                eprintln!("loco_core: a background job failed");
            }
        }
    }

    pub fn state(&self) -> MutexGuard<'_, State> {
        lock(&self.state)
    }

    /// Searches again: Discovering, then the snapshot, then Ready, PollingFallback or NoSpeakers;
    /// NetworkError with nothing found when the household file denies local network access.
    fn discover(&self) {
        self.deliver(Event::status(CoreStatus::Discovering));
        let mut state = self.state();
        state.found = if self.local_network_denied {
            HashSet::new()
        } else {
            house::discover(&state.homes, &self.config)
        };
        let households = state.households(now_ms());
        let status = if self.local_network_denied {
            CoreStatus::NetworkError {
                message: "This computer may not reach the local network.".to_string(),
                local_network_denied: true,
            }
        } else if households.is_empty() {
            CoreStatus::NoSpeakers
        } else if self.config.force_polling {
            CoreStatus::PollingFallback
        } else {
            CoreStatus::Ready
        };
        let events = [
            Event::Snapshot(wire::encode(&households)),
            Event::status(status),
        ];
        drop(state);
        for event in events {
            self.deliver(event);
        }
    }

    /// Calls the listener unless the core was shut down; never under a lock.
    pub fn deliver(&self, event: Event) {
        let Some(table) = vtable() else { return };
        let (method, bytes) = match event {
            Event::Snapshot(b) => (table.on_snapshot, b),
            Event::Delta(b) => (table.on_delta, b),
            Event::Status(b) => (table.on_status, b),
        };
        let Some(method) = method else { return };
        {
            let mut state = self.state();
            if state.stopped {
                return;
            }
            state.calling = true;
        }
        let mut status = RustCallStatus::default();
        let mut out_return = 0u64;
        method(
            self.listener,
            RustBuffer::from_vec(bytes),
            &mut out_return as *mut u64 as *mut c_void,
            &mut status,
        );
        if status.code != 0 {
            let message = String::from_utf8_lossy(&status.error_buf.into_vec()).into_owned();
            eprintln!(
                "loco_core: the listener reported an error (code {}): {message}",
                status.code
            );
        }
        self.state().calling = false;
        self.changed.notify_all();
    }

    /// Stops all work; once it returns no listener call is made, unless it runs inside one.
    pub fn stop(&self) {
        let mut state = self.state();
        state.stopped = true;
        lock(&self.jobs).take();
        self.changed.notify_all();
        if self.worker.get() != Some(&thread::current().id()) {
            while state.calling {
                state = self.changed.wait(state).unwrap_or_else(|e| e.into_inner());
            }
        }
    }

    fn free_listener(&self) {
        if !self.listener_freed.swap(true, SeqCst) {
            if let Some(free) = vtable().and_then(|t| t.free) {
                free(self.listener);
            }
        }
    }
}

fn load_household_file(now: u64) -> Result<HouseholdFile, LocoError> {
    match std::env::var("LOCO_CORE_HOUSEHOLD") {
        Ok(path) if !path.trim().is_empty() => {
            let text = std::fs::read_to_string(&path)
                .map_err(|e| LocoError::Io(format!("{path}: {e}")))?;
            house::parse(&text, now).map_err(|e| LocoError::Parse(format!("{path}, {e}")))
        }
        _ => house::parse(include_str!("../household.txt"), now)
            .map_err(|e| LocoError::Parse(format!("household.txt, {e}"))),
    }
}

// ---- handles -----------------------------------------------------------------------------

/// Every live handle; each clone gets its own id.
static HANDLES: Mutex<BTreeMap<u64, Arc<Core>>> = Mutex::new(BTreeMap::new());
static NEXT_HANDLE: AtomicU64 = AtomicU64::new(1);

fn register(core: Arc<Core>) -> u64 {
    core.handles.fetch_add(1, SeqCst);
    let id = NEXT_HANDLE.fetch_add(1, SeqCst);
    lock(&HANDLES).insert(id, core);
    id
}

/// Drops one handle's reference; the last one stops the core and frees the listener.
fn release(core: Arc<Core>) {
    if core.handles.fetch_sub(1, SeqCst) == 1 {
        core.stop();
        core.free_listener();
    }
}

/// The reference a method call consumes, released when the call ends.
struct Lease(Option<Arc<Core>>);

impl Drop for Lease {
    fn drop(&mut self) {
        if let Some(core) = self.0.take() {
            release(core);
        }
    }
}

fn lease(ptr: u64) -> Result<Lease, Failure> {
    let core = lock(&HANDLES).remove(&ptr);
    core.map(|c| Lease(Some(c)))
        .ok_or_else(|| Failure::Panic(format!("loco_core: unknown core handle {ptr}")))
}

/// A method that may fail with a LocoError.
fn method<T: Default>(
    ptr: u64,
    status: *mut RustCallStatus,
    f: impl FnOnce(&Core) -> Result<T, LocoError>,
) -> T {
    guarded(status, || {
        let lease = lease(ptr)?;
        Ok(f(lease.0.as_ref().expect("held"))?)
    })
}

/// A method the bindings call without an error converter: it never reports a LocoError.
fn quiet<T: Default>(
    ptr: u64,
    status: *mut RustCallStatus,
    f: impl FnOnce(&Core) -> Result<T, LocoError>,
) -> T {
    guarded(status, || {
        let lease = lease(ptr)?;
        f(lease.0.as_ref().expect("held")).map_err(|e| Failure::Panic(e.message()))
    })
}

#[no_mangle]
pub extern "C" fn uniffi_loco_core_fn_func_core_start(
    config: RustBuffer,
    listener: u64,
    status: *mut RustCallStatus,
) -> u64 {
    let config = arg::<CoreConfig>(config, "config");
    guarded(status, || {
        let started = config.and_then(|config| Core::start(config, listener));
        if started.is_err() {
            if let Some(free) = vtable().and_then(|t| t.free) {
                free(listener);
            }
        }
        Ok(started?)
    })
}

#[no_mangle]
pub extern "C" fn uniffi_loco_core_fn_clone_lococore(ptr: u64, status: *mut RustCallStatus) -> u64 {
    guarded(status, || {
        let core = lock(&HANDLES).get(&ptr).cloned();
        let core =
            core.ok_or_else(|| Failure::Panic(format!("loco_core: unknown core handle {ptr}")))?;
        Ok(register(core))
    })
}

#[no_mangle]
pub extern "C" fn uniffi_loco_core_fn_free_lococore(ptr: u64, status: *mut RustCallStatus) {
    guarded(status, || lease(ptr).map(drop))
}

// ---- the methods -------------------------------------------------------------------------

#[no_mangle]
pub extern "C" fn uniffi_loco_core_fn_method_lococore_snapshot(
    ptr: u64,
    status: *mut RustCallStatus,
) -> RustBuffer {
    quiet(ptr, status, |core| {
        Ok(reply(&core.state().households(now_ms())))
    })
}

#[no_mangle]
pub extern "C" fn uniffi_loco_core_fn_method_lococore_rescan(
    ptr: u64,
    status: *mut RustCallStatus,
) {
    quiet(ptr, status, |core| {
        core.send(Job::Discover);
        Ok(())
    })
}

#[no_mangle]
pub extern "C" fn uniffi_loco_core_fn_method_lococore_network_changed(
    ptr: u64,
    status: *mut RustCallStatus,
) {
    quiet(ptr, status, |core| {
        core.send(Job::Discover);
        Ok(())
    })
}

#[no_mangle]
pub extern "C" fn uniffi_loco_core_fn_method_lococore_set_focus(
    ptr: u64,
    group_id: RustBuffer,
    status: *mut RustCallStatus,
) {
    let group_id = arg::<Option<String>>(group_id, "focus");
    quiet(ptr, status, |core| {
        let focus = group_id?;
        let mut state = core.state();
        let read = match focus.as_deref().map(|id| state.group_index(id)) {
            Some(Ok((h, g))) => state.read_group(h, g, now_ms()),
            _ => None,
        };
        state.focus = focus;
        drop(state);
        core.send(Job::Deliver(read.into_iter().collect()));
        Ok(())
    })
}

#[no_mangle]
pub extern "C" fn uniffi_loco_core_fn_method_lococore_shutdown(
    ptr: u64,
    status: *mut RustCallStatus,
) {
    quiet(ptr, status, |core| {
        core.stop();
        Ok(())
    })
}

#[no_mangle]
pub extern "C" fn uniffi_loco_core_fn_method_lococore_art_cache_bytes(
    ptr: u64,
    status: *mut RustCallStatus,
) -> u64 {
    quiet(ptr, status, |core| Ok(content::art_cache_bytes(core)))
}

#[no_mangle]
pub extern "C" fn uniffi_loco_core_fn_method_lococore_clear_art_cache(
    ptr: u64,
    status: *mut RustCallStatus,
) {
    quiet(ptr, status, content::clear_art_cache)
}

#[no_mangle]
pub extern "C" fn uniffi_loco_core_fn_method_lococore_set_internet_art(
    ptr: u64,
    enabled: i8,
    status: *mut RustCallStatus,
) {
    quiet(ptr, status, |core| {
        core.state().internet_art = enabled != 0;
        Ok(())
    })
}

/// Commands on a group (a coordinator's player id or a group id) or on one player, run by
/// `playback`.
macro_rules! commands {
    ($($name:ident($($arg:ident: $ty:ty),*) => $run:path;)*) => {$(
        #[no_mangle]
        pub extern "C" fn $name(ptr: u64, id: RustBuffer, $($arg: $ty,)* status: *mut RustCallStatus) {
            let id = text(id);
            method(ptr, status, |core| {
                let id = id?;
                playback::command(core, |state, now| $run(state, &id, $($arg,)* now))
            })
        }
    )*};
}

commands! {
    uniffi_loco_core_fn_method_lococore_play() => playback::play;
    uniffi_loco_core_fn_method_lococore_pause() => playback::pause;
    uniffi_loco_core_fn_method_lococore_toggle_play_pause() => playback::toggle_play_pause;
    uniffi_loco_core_fn_method_lococore_next() => playback::next;
    uniffi_loco_core_fn_method_lococore_previous() => playback::previous;
    uniffi_loco_core_fn_method_lococore_seek(position_ms: u64) => playback::seek;
    uniffi_loco_core_fn_method_lococore_set_crossfade(on: i8) => playback::set_crossfade;
    uniffi_loco_core_fn_method_lococore_set_group_volume(volume: u8) => playback::set_group_volume;
    uniffi_loco_core_fn_method_lococore_adjust_group_volume(delta: i8) => playback::adjust_group_volume;
    uniffi_loco_core_fn_method_lococore_set_group_mute(muted: i8) => playback::set_group_mute;
    uniffi_loco_core_fn_method_lococore_leave() => playback::leave;
    uniffi_loco_core_fn_method_lococore_set_player_volume(volume: u8) => playback::set_player_volume;
    uniffi_loco_core_fn_method_lococore_set_player_mute(muted: i8) => playback::set_player_mute;
}

#[no_mangle]
pub extern "C" fn uniffi_loco_core_fn_method_lococore_queue(
    ptr: u64,
    group_id: RustBuffer,
    start: u32,
    count: u32,
    status: *mut RustCallStatus,
) -> RustBuffer {
    let group_id = text(group_id);
    method(ptr, status, |core| {
        Ok(reply(&content::queue(core, &group_id?, start, count)?))
    })
}

#[no_mangle]
pub extern "C" fn uniffi_loco_core_fn_method_lococore_queue_play_at(
    ptr: u64,
    group_id: RustBuffer,
    position: u32,
    status: *mut RustCallStatus,
) {
    let group_id = text(group_id);
    method(ptr, status, |core| {
        content::play_at(core, &group_id?, position)
    })
}

#[no_mangle]
pub extern "C" fn uniffi_loco_core_fn_method_lococore_queue_move(
    ptr: u64,
    group_id: RustBuffer,
    from: u32,
    to: u32,
    status: *mut RustCallStatus,
) {
    let group_id = text(group_id);
    method(ptr, status, |core| {
        content::move_track(core, &group_id?, from, to)
    })
}

#[no_mangle]
pub extern "C" fn uniffi_loco_core_fn_method_lococore_queue_remove(
    ptr: u64,
    group_id: RustBuffer,
    position: u32,
    status: *mut RustCallStatus,
) {
    let group_id = text(group_id);
    method(ptr, status, |core| {
        content::remove_track(core, &group_id?, position)
    })
}

#[no_mangle]
pub extern "C" fn uniffi_loco_core_fn_method_lococore_queue_clear(
    ptr: u64,
    group_id: RustBuffer,
    status: *mut RustCallStatus,
) {
    let group_id = text(group_id);
    method(ptr, status, |core| content::clear(core, &group_id?))
}

#[no_mangle]
pub extern "C" fn uniffi_loco_core_fn_method_lococore_queue_save(
    ptr: u64,
    group_id: RustBuffer,
    title: RustBuffer,
    status: *mut RustCallStatus,
) {
    let (group_id, title) = (text(group_id), text(title));
    method(ptr, status, |core| content::save(core, &group_id?, &title?))
}

#[no_mangle]
pub extern "C" fn uniffi_loco_core_fn_method_lococore_set_play_mode(
    ptr: u64,
    group_id: RustBuffer,
    mode: RustBuffer,
    status: *mut RustCallStatus,
) {
    let (group_id, mode) = (text(group_id), arg::<PlayMode>(mode, "play mode"));
    method(ptr, status, |core| {
        let (group_id, mode) = (group_id?, mode?);
        playback::command(core, |state, now| {
            playback::set_play_mode(state, &group_id, mode, now)
        })
    })
}

#[no_mangle]
pub extern "C" fn uniffi_loco_core_fn_method_lococore_set_sleep_timer(
    ptr: u64,
    group_id: RustBuffer,
    minutes: RustBuffer,
    status: *mut RustCallStatus,
) {
    let (group_id, minutes) = (text(group_id), arg::<Option<u32>>(minutes, "sleep timer"));
    method(ptr, status, |core| {
        let (group_id, minutes) = (group_id?, minutes?);
        playback::command(core, |state, now| {
            playback::set_sleep_timer(state, &group_id, minutes, now)
        })
    })
}

#[no_mangle]
pub extern "C" fn uniffi_loco_core_fn_method_lococore_play_item(
    ptr: u64,
    group_id: RustBuffer,
    item: RustBuffer,
    action: RustBuffer,
    status: *mut RustCallStatus,
) {
    let group_id = text(group_id);
    let item = arg::<BrowseItem>(item, "item");
    let action = arg::<PlayAction>(action, "play action");
    method(ptr, status, |core| {
        content::play_item(core, &group_id?, &item?, action?)
    })
}

#[no_mangle]
pub extern "C" fn uniffi_loco_core_fn_method_lococore_play_line_in(
    ptr: u64,
    group_id: RustBuffer,
    source_player_id: RustBuffer,
    status: *mut RustCallStatus,
) {
    let (group_id, source) = (text(group_id), text(source_player_id));
    method(ptr, status, |core| {
        let (group_id, source) = (group_id?, source?);
        playback::command(core, |state, now| {
            playback::play_input(state, &group_id, &source, SourceKind::LineIn, now)
        })
    })
}

#[no_mangle]
pub extern "C" fn uniffi_loco_core_fn_method_lococore_play_tv(
    ptr: u64,
    group_id: RustBuffer,
    player_id: RustBuffer,
    status: *mut RustCallStatus,
) {
    let (group_id, player_id) = (text(group_id), text(player_id));
    method(ptr, status, |core| {
        let (group_id, player_id) = (group_id?, player_id?);
        playback::command(core, |state, now| {
            playback::play_input(state, &group_id, &player_id, SourceKind::Tv, now)
        })
    })
}

#[no_mangle]
pub extern "C" fn uniffi_loco_core_fn_method_lococore_join(
    ptr: u64,
    player_id: RustBuffer,
    target_group_id: RustBuffer,
    status: *mut RustCallStatus,
) {
    let (player_id, target) = (text(player_id), text(target_group_id));
    method(ptr, status, |core| {
        let (player_id, target) = (player_id?, target?);
        playback::command(core, |state, now| {
            playback::join(state, &player_id, &target, now)
        })
    })
}

#[no_mangle]
pub extern "C" fn uniffi_loco_core_fn_method_lococore_set_group_members(
    ptr: u64,
    coordinator_id: RustBuffer,
    member_ids: RustBuffer,
    status: *mut RustCallStatus,
) {
    let (coordinator, members) = (
        text(coordinator_id),
        arg::<Vec<String>>(member_ids, "member ids"),
    );
    method(ptr, status, |core| {
        let (coordinator, members) = (coordinator?, members?);
        playback::command(core, |state, now| {
            playback::set_group_members(state, &coordinator, members, now)
        })
    })
}

#[no_mangle]
pub extern "C" fn uniffi_loco_core_fn_method_lococore_browse(
    ptr: u64,
    household_id: RustBuffer,
    object_id: RustBuffer,
    start: u32,
    count: u32,
    status: *mut RustCallStatus,
) -> RustBuffer {
    let (household_id, object_id) = (text(household_id), text(object_id));
    method(ptr, status, |core| {
        let page = content::browse(core, &household_id?, &object_id?, start, count)?;
        Ok(reply(&page))
    })
}

#[no_mangle]
pub extern "C" fn uniffi_loco_core_fn_method_lococore_browse_letter_index(
    ptr: u64,
    household_id: RustBuffer,
    object_id: RustBuffer,
    letter: RustBuffer,
    status: *mut RustCallStatus,
) -> u32 {
    let (household_id, object_id, letter) = (text(household_id), text(object_id), text(letter));
    method(ptr, status, |core| {
        content::letter_index(core, &household_id?, &object_id?, &letter?)
    })
}

#[no_mangle]
pub extern "C" fn uniffi_loco_core_fn_method_lococore_search_library(
    ptr: u64,
    household_id: RustBuffer,
    term: RustBuffer,
    status: *mut RustCallStatus,
) -> RustBuffer {
    let (household_id, term) = (text(household_id), text(term));
    method(ptr, status, |core| {
        Ok(reply(&content::search(core, &household_id?, &term?)?))
    })
}

#[no_mangle]
pub extern "C" fn uniffi_loco_core_fn_method_lococore_delete_playlist(
    ptr: u64,
    household_id: RustBuffer,
    object_id: RustBuffer,
    status: *mut RustCallStatus,
) {
    let (household_id, object_id) = (text(household_id), text(object_id));
    method(ptr, status, |core| {
        content::delete_playlist(core, &household_id?, &object_id?)
    })
}

#[no_mangle]
pub extern "C" fn uniffi_loco_core_fn_method_lococore_alarms(
    ptr: u64,
    household_id: RustBuffer,
    status: *mut RustCallStatus,
) -> RustBuffer {
    let household_id = text(household_id);
    method(ptr, status, |core| {
        Ok(reply(&content::alarms(core, &household_id?)?))
    })
}

#[no_mangle]
pub extern "C" fn uniffi_loco_core_fn_method_lococore_alarm_upsert(
    ptr: u64,
    household_id: RustBuffer,
    alarm: RustBuffer,
    status: *mut RustCallStatus,
) -> RustBuffer {
    let (household_id, alarm) = (text(household_id), arg::<Alarm>(alarm, "alarm"));
    method(ptr, status, |core| {
        let id = content::upsert_alarm(core, &household_id?, alarm?)?;
        Ok(RustBuffer::from_vec(id.into_bytes()))
    })
}

#[no_mangle]
pub extern "C" fn uniffi_loco_core_fn_method_lococore_alarm_delete(
    ptr: u64,
    household_id: RustBuffer,
    alarm_id: RustBuffer,
    status: *mut RustCallStatus,
) {
    let (household_id, alarm_id) = (text(household_id), text(alarm_id));
    method(ptr, status, |core| {
        content::delete_alarm(core, &household_id?, &alarm_id?)
    })
}

#[no_mangle]
pub extern "C" fn uniffi_loco_core_fn_method_lococore_speaker_clock(
    ptr: u64,
    household_id: RustBuffer,
    status: *mut RustCallStatus,
) -> RustBuffer {
    let household_id = text(household_id);
    method(ptr, status, |core| {
        Ok(reply(&content::clock(core, &household_id?)?))
    })
}

#[no_mangle]
pub extern "C" fn uniffi_loco_core_fn_method_lococore_fetch_art(
    ptr: u64,
    art_key: RustBuffer,
    max_px: u32,
    status: *mut RustCallStatus,
) -> RustBuffer {
    let art_key = text(art_key);
    method(ptr, status, |core| {
        Ok(reply(&content::fetch_art(core, &art_key?, max_px)?))
    })
}

// ---- loco_model ------------------------------------------------------------------------

#[no_mangle]
pub extern "C" fn uniffi_loco_model_fn_func_loco_error_message(
    error: RustBuffer,
    status: *mut RustCallStatus,
) -> RustBuffer {
    let bytes = error.into_vec();
    guarded(status, || {
        let error: LocoError =
            wire::decode(&bytes).map_err(|e| Failure::Panic(format!("loco_error_message: {e}")))?;
        Ok(RustBuffer::from_vec(error.message().into_bytes()))
    })
}
