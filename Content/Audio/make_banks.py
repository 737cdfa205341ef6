# Writes SILENT PLACEHOLDER XACT banks (Music_Archive.xgs, Sound.xsb, BGM.xwb,
# BGS.xwb, SFX.xwb) for the game's cues, because no XACT builder runs here.
# The layout is what MonoGame 3.8.3's AudioEngine/SoundBank/WaveBank readers parse.
# To add a cue: add its name to one of the lists below and run: python3 make_banks.py
import os
import struct

MUSIC = ["Opening", "Lonely Night", "Solitude", "Sorcery", "Shining Castle",
         "Peoples March", "Closing Dream", "Crimson Castle", "Beneath The Lights",
         "It Comes", "Fire Storm"]
BGS = ["weather_wind"]
SFX = ["cursor", "decision", "swing", "hit", "cast", "heal"]

# (wave bank name, cues, loop forever?, category index in the .xgs)
BANKS = [("BGM", MUSIC, True, 2), ("BGS", BGS, True, 1), ("SFX", SFX, False, 1)]
CATEGORIES = ["Global", "Default", "Music"]

RATE = 22050
SAMPLES = RATE // 4                  # 0.25 s of 16-bit mono silence
SILENCE = bytes(SAMPLES * 2)
VOLUME_0DB = 180                     # XACT volume byte meaning 0 dB
NONE = 0xFFFFFFFF                    # "no such table" offset
OUT = os.path.dirname(os.path.abspath(__file__))


def name64(s):
    return s.encode("utf-8").ljust(64, b"\0")


def xgs():
    # Header (77 bytes): "XGSF" (uint 0x46534758), content version 46, tool version 42, crc,
    # timestamp, platform 1, counts, then 11 table offsets.
    # There are no variables, RPC curves or DSP presets; MonoGame still seeks
    # to the (empty) variable tables, so they point at the end of the file.
    cats_off = 77
    names_off = cats_off + 10 * len(CATEGORIES)
    end = names_off + sum(len(n.encode("utf-8")) + 1 for n in CATEGORIES)
    head = struct.pack("<4sHHHQB", b"XGSF", 46, 42, 0, 0, 1)
    head += struct.pack("<7H", len(CATEGORIES), 0, 0, 0, 0, 0, 0)  # cats, vars, ?, ?, rpcs, dsp presets, dsp params
    head += struct.pack("<11I", cats_off, end, NONE, NONE, NONE, NONE,
                        names_off, end, NONE, NONE, NONE)
    body = b""
    for i, name in enumerate(CATEGORIES):
        # max instances (255 = no limit), fade in/out ms, instance flags,
        # parent category, volume, visibility (bit0 background music, bit1 public)
        body += struct.pack("<BHHBHBB", 255, 0, 0, 0, 0xFFFF if i == 0 else 0,
                            VOLUME_0DB, 3 if name == "Music" else 2)
    body += b"".join(n.encode("utf-8") + b"\0" for n in CATEGORIES)
    return head + body


def sound(offset, category, wave_bank, track, loop):
    """One XACT sound; offset is where it sits in the .xsb file."""
    if not loop:
        # Simple sound: flags 0, category, volume, pitch, priority, entry
        # length, then the wave (track index in the wave bank, wave bank index).
        return struct.pack("<BHBhBHHB", 0x00, category, VOLUME_0DB, 0, 0, 12, track, wave_bank)
    # Complex sound (flags 1) with one track whose single PlayWave event
    # (type 1, time 0, separator 0xFF) has loop count 255 = loop forever.
    # The track entry points at its event list, which follows it directly.
    events = offset + 10 + 9
    return (struct.pack("<BHBhBHB", 0x01, category, VOLUME_0DB, 0, 0, 36, 1)
            + struct.pack("<BIHH", VOLUME_0DB, events, 0, 0)
            + struct.pack("<BIHBBHBBHH", 1, 1, 0, 0xFF, 0, track, wave_bank, 255, 0, 0))


def xsb():
    cues = [(name, b, i, loop, cat)
            for b, (_, names, loop, cat) in enumerate(BANKS)
            for i, name in enumerate(names)]
    names = [c[0] for c in cues]
    assert len(set(names)) == len(names), "cue names must be unique"

    wavebanks_off = 74 + 64
    sounds_off = wavebanks_off + 64 * len(BANKS)
    sounds, offsets = b"", []
    for name, bank, track, loop, cat in cues:
        offsets.append(sounds_off + len(sounds))
        sounds += sound(offsets[-1], cat, bank, track, loop)
    simple_off = sounds_off + len(sounds)
    simple = b"".join(struct.pack("<BI", 0x04, off) for off in offsets)
    names_off = simple_off + len(simple)
    name_table = b"".join(n.encode("utf-8") + b"\0" for n in names)

    n = len(cues)
    head = struct.pack("<4sHHHQB", b"SDBK", 46, 43, 0, 0, 1)
    head += struct.pack("<HHHHBHHH", n, 0, 0, n, len(BANKS), n, len(name_table), 0)
    head += struct.pack("<10I", simple_off, NONE, names_off, NONE, NONE, NONE,
                        wavebanks_off, NONE, NONE, sounds_off)
    wavebanks = b"".join(name64(b[0]) for b in BANKS)
    return head + name64("Sound") + wavebanks + sounds + simple + name_table


def xwb(bank_name, count):
    # Header: 'WBND', version 46, header version 44, then 5 segments
    # (bank data, entry metadata, seek tables, entry names, wave data).
    data_off = 52
    meta_off = data_off + 96
    wave_off = meta_off + 24 * count
    segments = [(data_off, 96), (meta_off, 24 * count), (wave_off, 0), (wave_off, 0),
                (wave_off, len(SILENCE))]
    head = struct.pack("<4sII", b"WBND", 46, 44)
    head += b"".join(struct.pack("<II", o, l) for o, l in segments)
    # Bank data: flags 0 (in-memory, no names), entry count, name, metadata
    # entry size 24, name size 0, alignment 4, compact format 0, build time 0.
    data = struct.pack("<II", 0, count) + name64(bank_name) + struct.pack("<IIIIQ", 24, 0, 4, 0, 0)
    # Mini wave format: PCM (0), 1 channel, rate, block align 2, 16-bit flag.
    fmt = 0 | (1 << 2) | (RATE << 5) | (2 << 23) | (1 << 31)
    # Every entry plays the same silent block (offset 0 in the wave data segment).
    entry = struct.pack("<IIIIII", SAMPLES << 4, fmt, 0, len(SILENCE), 0, 0)
    return head + data + entry * count + SILENCE


def write(name, blob):
    with open(os.path.join(OUT, name), "wb") as f:
        f.write(blob)
    print("%-18s %6d bytes" % (name, len(blob)))


write("Music_Archive.xgs", xgs())
write("Sound.xsb", xsb())
for bank_name, names, _, _ in BANKS:
    write(bank_name + ".xwb", xwb(bank_name, len(names)))
