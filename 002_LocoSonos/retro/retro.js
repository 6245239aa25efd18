// The retro player: Webamp showing the focused room, its queue as the playlist, and a room list.
// The speakers play, not this page: Webamp's controls post commands to the shell (RetroCommand,
// {cmd, ...}) and the shell's messages (RetroMessage, {type, ...}) set what Webamp shows.
'use strict';
const view = window.chrome.webview;
const post = message => view.postMessage(message);
// What the shell last said; the smoke test reads it as webamp.store.getState().loco.
const loco = { nowPlaying: null, rooms: [], focused: null, group: null, scale: 1, alwaysOnTop: false };
const roomsEl = document.getElementById('rooms');
let dragged = 0, resizing = false;

// Webamp's media, silent: no audio element, nothing loaded, no events.
class Silent {
  on() {} timeElapsed() { return 0; } duration() { return 0; }
  async play() {} pause() {} stop() {} seekToPercentComplete() {} async loadFromUrl() {}
  setVolume() {} setBalance() {} setPreamp() {} setEqBand() {} disableEq() {} enableEq() {} dispose() {}
  getAnalyser() { return this.analyser ??= new OfflineAudioContext(1, 1, 44100).createAnalyser(); }
}

// The user's actions become commands; actions marked loco come from the shell and go through.
const commands = api => next => action => {
  if (action.loco) return next(action);
  const { media } = api.getState();
  switch (action.type) {
    // Playback state and the playlist's content belong to the speakers.
    case 'PLAY': case 'PAUSE': case 'STOP': case 'ADD_TRACK_FROM_URL':
    case 'SET_TRACK_ORDER': case 'REVERSE_LIST': case 'RANDOMIZE_LIST':
      return;
    // Track ids are queue positions (1-based).
    case 'PLAY_TRACK': case 'BUFFER_TRACK':
      return post({ cmd: 'queuePlay', position: action.id });
    case 'REMOVE_TRACKS':
      // From the last, so the positions still to send stay right.
      action.ids.map(Number).sort((a, b) => b - a).forEach(position => post({ cmd: 'queueRemove', position }));
      return;
    case 'REMOVE_ALL_TRACKS':
      return post({ cmd: 'queueClear' });
    case 'SEEK_TO_PERCENT_COMPLETE': {
      const ms = loco.group?.seekable && loco.group.track?.durationMs;
      if (ms) post({ cmd: 'seek', positionMs: Math.round(action.percent * ms / 100) });
      return;
    }
    case 'SET_VOLUME':
      post({ cmd: 'volume', value: action.volume });
      break;
    case 'TOGGLE_SHUFFLE':
      return post({ cmd: 'setPlayMode', shuffle: !media.shuffle, repeat: loco.group?.repeat ?? 'Off' });
    case 'TOGGLE_REPEAT':
      return post({ cmd: 'setPlayMode', shuffle: media.shuffle, repeat: media.repeat ? 'Off' : 'All' });
    case 'TOGGLE_DOUBLESIZE_MODE':
      return post({ cmd: 'setScale', value: loco.scale > 1 ? 1 : 2 });
    case 'DRAG_SELECTED': {
      // Shown now, sent as moves when the mouse is released. Webamp counts rows in zoomed pixels,
      // so its offsets are summed and divided by the scale.
      const rows = n => Math.floor(n / loco.scale);
      const by = rows(dragged += action.offset) - rows(dragged - action.offset);
      if (by) next({ ...action, offset: by });
      return;
    }
  }
  return next(action);
};

const webamp = new Webamp({
  windowLayout: { main: { position: { top: 0, left: 0 } }, playlist: { position: { top: 116, left: 0 } } },
  __customMediaClass: Silent,
  __customMiddlewares: [commands],
});
const store = webamp.store;
const apply = action => store.dispatch({ ...action, loco: true });
// Webamp has no place for other state in its store, so loco rides along on each state read.
const getState = store.getState;
store.getState = () => Object.defineProperty(getState(), 'loco', { value: loco, configurable: true });
window.__retro = { webamp };

function showState(g) {
  loco.group = g;
  const t = g?.track;
  loco.nowPlaying = !t ? null : t.artist != null ? `${t.artist} - ${t.title}`
    : t.station != null && t.station !== t.title ? `${t.station} - ${t.title}` : t.title;
  apply(loco.nowPlaying ? { type: 'SET_USER_MESSAGE', message: loco.nowPlaying } : { type: 'UNSET_USER_MESSAGE' });
  apply({ type: !g || g.transport === 'Stopped' ? 'STOP' : g.transport === 'PausedPlayback' ? 'PAUSE' : 'PLAY' });
  if (!g) return;
  const { media, userInput } = store.getState();
  if (media.volume !== g.volume && userInput.focus !== 'volume') apply({ type: 'SET_VOLUME', volume: g.volume });
  if (media.shuffle !== g.shuffle) apply({ type: 'TOGGLE_SHUFFLE' });
  if (media.repeat !== (g.repeat !== 'Off')) apply({ type: 'TOGGLE_REPEAT' });
  tick();
}

function tick() {
  const g = loco.group;
  if (!g) return;
  const ms = g.positionMs + (g.transport === 'Playing' ? Date.now() - g.sampledAt : 0);
  apply({ type: 'UPDATE_TIME_ELAPSED', elapsed: Math.min(ms, g.track?.durationMs ?? ms) / 1000 });
}

function showQueue({ items, current }) {
  apply({ type: 'REMOVE_ALL_TRACKS' });
  items.forEach((t, i) => apply({
    type: 'ADD_TRACK_FROM_URL', id: t.position, atIndex: i, url: '',
    defaultName: t.artist != null ? `${t.artist} - ${t.title}` : t.title,
    duration: t.durationMs / 1000 || null,
  }));
  if (current != null) apply({ type: 'BUFFER_TRACK', id: current });
}

function showRooms() {
  roomsEl.querySelector('ul').replaceChildren(...loco.rooms.map(r => {
    const li = document.createElement('li');
    li.textContent = (r.playing ? '\u25B6 ' : '') + r.name;
    li.className = r.id === loco.focused ? 'focused' : '';
    li.onclick = () => post({ cmd: 'focusGroup', id: r.id });
    return li;
  }));
  layout();
}

// Webamp's open windows stacked from the top, the room list under them; the shell sizes the
// window to this, in CSS pixels before the scale.
let size = '';
function layout() {
  if (!document.getElementById('main-window')) return;
  const windows = store.getState().windows.genWindows;
  const positions = {};
  let y = 0, width = 0;
  for (const id of ['main', 'equalizer', 'playlist']) {
    const el = document.querySelector(`#${id}-window, #${id}-window-shade`);
    if (!el) continue;
    const r = el.getBoundingClientRect();
    positions[id] = { x: 0, y };
    y += r.height / loco.scale;
    width = Math.max(width, r.width / loco.scale);
  }
  if (Object.entries(positions).some(([id, p]) => windows[id].position.x !== 0 || windows[id].position.y !== p.y))
    apply({ type: 'UPDATE_WINDOW_POSITIONS', positions, absolute: true });
  roomsEl.style.top = y + 'px';
  if (!roomsEl.hidden) y += roomsEl.offsetHeight;
  const [w, h] = [Math.ceil(Math.max(width, 275)), Math.ceil(y)];
  if (`${w}x${h}` !== size && h > 0) {
    size = `${w}x${h}`;
    post({ cmd: 'resize', width: w, height: h });
  }
}
let laying = false;
store.subscribe(() => laying || (laying = requestAnimationFrame(() => { laying = false; layout(); })));

view.addEventListener('message', ({ data: m }) => {
  switch (m.type) {
    case 'state': return showState(m.group);
    case 'queue': return showQueue(m);
    case 'groups': loco.rooms = m.items; loco.focused = m.focused; return showRooms();
    case 'skin': return webamp.setSkinFromUrl(m.url);
    case 'window':
      loco.scale = m.scale;
      loco.alwaysOnTop = m.alwaysOnTop;
      document.body.style.zoom = m.scale;
      return layout();
    case 'toggleWindow':
      if (m.id !== 'rooms') return apply({ type: 'TOGGLE_WINDOW', windowId: m.id });
      roomsEl.hidden = !roomsEl.hidden;
      return layout();
  }
});

const menu = () => {
  const w = store.getState().windows.genWindows;
  return { cmd: 'contextMenu', equalizer: w.equalizer.open, playlist: w.playlist.open, rooms: !roomsEl.hidden };
};
// Buttons by id, or by the playlist's small transport buttons' class (playlist-<name>-button).
const buttons = {
  previous: 'previous', play: 'play', pause: 'pause', stop: 'stop', next: 'next', eject: 'openFavourites',
  about: 'openMain', option: 'contextMenu', 'button-a': 'setAlwaysOnTop',
};
addEventListener('click', e => {
  const t = e.target;
  const cmd = t.closest('#webamp') && buttons[t.id || /^playlist-(\w+)-button$/.exec(t.className)?.[1]];
  if (!cmd) return;
  e.preventDefault();
  e.stopPropagation();
  post(cmd === 'contextMenu' ? menu() : cmd === 'setAlwaysOnTop' ? { cmd, value: !loco.alwaysOnTop } : { cmd });
}, true);
addEventListener('contextmenu', e => { e.preventDefault(); e.stopPropagation(); post(menu()); }, true);
// Dragging a window's frame moves the app's window, not Webamp's windows within the page.
addEventListener('mousedown', e => {
  if (e.button !== 0 || !(e.target.classList?.contains('draggable') || e.target.id === 'rooms-title')) return;
  e.stopPropagation();
  post({ cmd: 'windowDrag' });
}, true);
// Webamp's resize corners step by the mouse's move in zoomed pixels, so while one is held they get
// the mouse in CSS pixels.
for (const type of ['mousedown', 'mousemove']) addEventListener(type, e => {
  if (type === 'mousedown') resizing = /resize-target$/.test(e.target.id);
  if (resizing) for (const k of ['clientX', 'clientY']) Object.defineProperty(e, k, { value: e[k] / loco.scale });
}, true);
addEventListener('mouseup', () => {
  if (!dragged) return;
  dragged = 0;
  const { trackOrder, selectedTracks } = store.getState().playlist;
  const ids = [...selectedTracks].sort((a, b) => a - b);
  const by = trackOrder.indexOf(ids[0]) + 1 - ids[0];
  if (by) (by > 0 ? ids.reverse() : ids).forEach(id => post({ cmd: 'queueMove', from: id, to: id + by }));
});
// A dropped skin file goes to the shell, which keeps it and sends it back as the skin.
addEventListener('dragover', e => e.preventDefault(), true);
addEventListener('drop', e => {
  e.preventDefault();
  e.stopPropagation();
  for (const file of e.dataTransfer.files) {
    if (!/\.(wsz|zip)$/i.test(file.name)) continue;
    const reader = new FileReader();
    reader.onload = () => post({ cmd: 'addSkin', name: file.name, data: reader.result.split(',')[1] });
    reader.readAsDataURL(file);
  }
}, true);
webamp.onWillClose(cancel => { cancel(); post({ cmd: 'close' }); });
setInterval(tick, 500);
// React owns the node it renders into; Webamp puts its windows in #webamp at the end of <body>.
webamp.renderWhenReady(document.getElementById('player')).then(() => { layout(); post({ cmd: 'ready' }); });
