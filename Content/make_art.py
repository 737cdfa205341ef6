# Writes the game's placeholder art: flat-coloured PNGs of the sizes the code's source
# rectangles assume, and the map layouts (one pixel per tile) from the ASCII maps below.
# The original art is not available; run this script to rebuild every .png under Content/.
import os
import struct
import zlib

ROOT = os.path.dirname(os.path.abspath(__file__))
CLEAR = (0, 0, 0, 0)


def save(path, width, height, pixel):
    """pixel(x, y) -> (r, g, b, a)"""
    rows = b""
    for y in range(height):
        rows += b"\0" + b"".join(bytes(pixel(x, y)) for x in range(width))
    def chunk(kind, data):
        return struct.pack(">I", len(data)) + kind + data + struct.pack(">I", zlib.crc32(kind + data))
    png = b"\x89PNG\r\n\x1a\n" + chunk(b"IHDR", struct.pack(">IIBBBBB", width, height, 8, 6, 0, 0, 0))
    png += chunk(b"IDAT", zlib.compress(rows, 9)) + chunk(b"IEND", b"")
    full = os.path.join(ROOT, path + ".png")
    os.makedirs(os.path.dirname(full), exist_ok=True)
    with open(full, "wb") as f:
        f.write(png)


def flat(path, width, height, color, border=None):
    def pixel(x, y):
        if border and (x < 2 or y < 2 or x >= width - 2 or y >= height - 2):
            return border
        return color
    save(path, width, height, pixel)


def box(x, y, left, top, right, bottom):
    return left <= x < right and top <= y < bottom


def darker(color):
    return tuple(c // 2 for c in color[:3]) + (255,)


# Characters: 32x32 frames, rows South, East, North, West, 4 frames each (128x128).
# A figure on a clear background; a dark stripe shows which way it faces.
def figure(path, color):
    def pixel(x, y):
        fx, fy, row = x % 32, y % 32, y // 32
        if not box(fx, fy, 8, 4, 24, 32):
            return CLEAR
        if row == 0 and fy < 12 or row == 2 and fy < 8 or row == 1 and fx >= 20 or row == 3 and fx < 12:
            return darker(color)
        return color + (255,)
    save(path, 128, 128, pixel)


# Weapons: idle frames 32x32 at x=0 on rows 0-3, swing frames 64x64 (4 each) on rows 2-5 (256x384).
def weapon(path, color):
    blade = color + (255,)
    def pixel(x, y):
        if y < 128:
            return blade if x < 32 and box(x % 32, y % 32, 24, 14, 27, 30) else CLEAR
        fx, fy, row = x % 64, y % 64, y // 64
        if row == 2 and box(fx, fy, 22, 44, 26, 63):   # South, origin (24, 46)
            return blade
        if row == 3 and box(fx, fy, 32, 30, 63, 34):   # East, origin (32, 40)
            return blade
        if row == 4 and box(fx, fy, 36, 2, 40, 36):    # North, origin (38, 40)
            return blade
        if row == 5 and box(fx, fy, 1, 30, 32, 34):    # West, origin (32, 40)
            return blade
        return CLEAR
    save(path, 256, 384, pixel)


# Projectiles: 4 frames of 32x32, facing North (128x32). Explosions: 4 frames of 16x16 (64x16).
def projectile(path, color, arrow=False):
    def pixel(x, y):
        fx = x % 32
        if arrow:
            return color + (255,) if box(fx, y, 15, 4, 17, 28) or box(fx, y, 12, 4, 20, 8) else CLEAR
        return color + (255,) if (fx - 16) ** 2 + (y - 16) ** 2 < 64 else CLEAR
    save(path, 128, 32, pixel)


def burst(path, color):
    save(path, 64, 16, lambda x, y: color + (255,) if (x % 16 - 8) ** 2 + (y - 8) ** 2 < 20 - 4 * (x // 16) else CLEAR)


# ---------------------------------------------------------------- System, screens, icons
flat("System/Title", 640, 480, (20, 20, 60, 255))
flat("System/Window", 640, 480, (20, 30, 80, 255), (200, 200, 220, 255))
flat("System/MessageWindow", 576, 128, (20, 30, 80, 255), (200, 200, 220, 255))
flat("System/Frame", 96, 96, CLEAR, (220, 190, 90, 255))
save("System/Faces", 192, 96, lambda x, y: (60, 90, 200, 255) if x < 96 else (60, 160, 60, 255))
flat("System/StatBar", 8, 8, (255, 255, 255, 255))
flat("System/Pane", 640, 480, (255, 255, 255, 255))
save("System/WorldMap", 640, 480, lambda x, y: (60, 150, 70, 255) if (x - 380) ** 2 / 4 + (y - 260) ** 2 < 19000 else (30, 60, 140, 255))
save("System/Icons/Feather", 32, 32, lambda x, y: (250, 240, 180, 255) if abs(y - 16) < (31 - x) // 3 and x > 3 else CLEAR)
flat("System/Icons/Herb Leaf", 32, 32, (80, 200, 80, 255), (30, 90, 30, 255))
flat("System/Icons/Ginseng Leaf", 32, 32, (120, 120, 230, 255), (40, 40, 110, 255))
flat("System/Icons/Guild Badge", 32, 32, (230, 200, 60, 255), (120, 90, 20, 255))
flat("Screens/LoadScreen1", 640, 480, (40, 60, 40, 255))
flat("Screens/LoadScreen2", 640, 480, (60, 40, 40, 255))
flat("Screens/TutorialMove", 640, 480, (40, 40, 70, 255))
flat("Screens/TutorialFight", 640, 480, (70, 40, 40, 255))

# ---------------------------------------------------------------- Characters and their gear
figure("Players/Rickettz", (70, 110, 230))
weapon("Players/Weapons/Sword", (220, 220, 230))
weapon("Players/Weapons/Bow", (160, 110, 60))
figure("Enemies/Dream Wolf", (200, 40, 40))
weapon("Enemies/Weapons/Fang", (250, 250, 250))
figure("Npcs/Villager", (60, 170, 60))
figure("Npcs/Merchant", (230, 170, 40))
figure("Npcs/Bandit", (200, 110, 40))
figure("Npcs/Sorceress", (150, 60, 190))
figure("Npcs/Isaac", (110, 20, 40))
figure("Npcs/Osmond", (150, 150, 150))
save("Npcs/Warp", 128, 128, lambda x, y: (80, 230, 230, 255) if 36 < (x % 32 - 16) ** 2 + (y % 32 - 20) ** 2 < 121 else CLEAR)
save("Npcs/Bed", 128, 128, lambda x, y: (140, 90, 50, 255) if box(x % 32, y % 32, 2, 8, 30, 32) else CLEAR)
projectile("Skills/Arrow", (200, 170, 120), arrow=True)
projectile("Skills/Fire Ball", (250, 120, 30))
projectile("Skills/Cure", (120, 250, 140))
burst("Explosions/Spark", (250, 250, 120))
burst("Explosions/Flame", (250, 90, 20))
burst("Explosions/Glow", (160, 255, 180))

# ---------------------------------------------------------------- Map tiles, objects, fog, weather
flat("Maps/Textures/Grass", 32, 32, (70, 140, 60, 255))
flat("Maps/Textures/Dirt", 32, 32, (150, 120, 80, 255))
flat("Maps/Textures/Wall", 32, 32, (90, 90, 100, 255), (50, 50, 60, 255))
flat("Maps/Textures/Floor", 32, 32, (120, 100, 90, 255), (100, 80, 70, 255))
save("Maps/Textures/Flowers", 32, 32, lambda x, y: (240, 220, 80, 255) if (x % 8, y % 8) in ((2, 2), (3, 2), (6, 5)) else CLEAR)
save("Maps/Objects/Tree", 32, 64, lambda x, y: (30, 90, 30, 255) if y < 40 and (x - 16) ** 2 + (y - 20) ** 2 < 240 else (100, 60, 30, 255) if box(x, y, 12, 36, 20, 64) else CLEAR)
save("Maps/Objects/Rock", 32, 32, lambda x, y: (130, 130, 130, 255) if (x - 16) ** 2 + (y - 18) ** 2 < 180 else CLEAR)
save("Fogs/Mist", 256, 128, lambda x, y: (255, 255, 255, max(0, 50 - int(((x - 128) ** 2 / 16 + (y - 64) ** 2 / 4) ** 0.5))))
save("Weather/Rain", 16, 16, lambda x, y: (170, 190, 255, 200) if x in (7, 8) and y > 2 else CLEAR)

# ---------------------------------------------------------------- Map layouts
# Ground: '.' index 0, ',' index 1, '#' index 2 (also a wall in the collision layer).
# Objects: 'T' index 0, 'R' index 1. Overlay: '*' index 0. Events: '0'-'9' are the map's eventPaths.
PALETTE = [(255, 255, 255), (192, 192, 192), (128, 128, 128), (64, 64, 64), (32, 32, 32),
           (0, 0, 255), (0, 0, 192), (0, 0, 128), (0, 0, 64), (0, 0, 32)]
BLACK = (0, 0, 0, 255)

MAPS = {
    "Seaplains_Campsite": [
        "##############################",
        "#............................#",
        "#..........5..6..7...........#",
        "#............................#",
        "#.......0.........T.....T....#",
        "#...,,,,,,,,,,,,,,,,,,,,,,,..#",
        "#...,..T...........1...R..,..#",
        "#...,....................,,..#",
        "#...,..*.*...T.....R.....,...#",
        "#...,...*................,...#",
        "#...,2..3................,,,4#",
        "#...,....................,...#",
        "#...,,,,,,,,,,,,,,,,,,,,,,...#",
        "#.........T..................#",
        "#...................8...9....#",
        "#.....R......T...............#",
        "#..................T.........#",
        "#....T.......................#",
        "#............................#",
        "##############################",
    ],
    "Seaplains_WindingPath": [
        "####################################################",
        "#..................................................#",
        "#.......T.......R...........T..........T...........#",
        "#..................................................#",
        "#...T.........T...........R..............T.....T...#",
        "#..................................................#",
        "#..........R...........T..........T................#",
        "#..................................................#",
        "#.....T.............,,,,,,,,,,,,.......R.......T...#",
        "#..................,,..........,,..................#",
        "#.........,,,,,,,,,,............,,,,,,,,,,.........#",
        "#........,,..............................,,,.......#",
        "#,,,,,,,,,..................................,,,,,,,#",
        "#..................................................#",
        "#.....R..........T..........R.............T........#",
        "#..................................................#",
        "#..T.......................T.......................#",
        "#...............R.....................R........T...#",
        "#..................................................#",
        "#.......T.................T.............T..........#",
        "#..................................................#",
        "#...R.......T.......................R..............#",
        "#..................................................#",
        "#..................................................#",
        "####################################################",
    ],
    "JunasCastle_PlayersRoom": [
        "##############",
        "#,,,,,,,,,,,,#",
        "#,,,,,,,,,,,,#",
        "#,,0,,,,,,,,,#",
        "#,,,,,,,,,,,,#",
        "#,,,,,,,,,,1,#",
        "#,,,,,,,,,,,,#",
        "#,,,,,,,,,,,,#",
        "#,,,,,2,,,,,,#",
        "##############",
    ],
    "JunasCastle_TrainingYard": [
        "####################",
        "#,,,,,,,,,,,,,,,,,,#",
        "#,,,,,,,,,,,,,,,,,,#",
        "#,,,,,,,,,,,,,,,,,,#",
        "#,,,,,,,,,,,,,,,,,,#",
        "#,,,,,,,,,,,,,,,,,,#",
        "#,,,,,,,,,,,,,,,,,,#",
        "#,,,,,,,,,,,,,,,,,,#",
        "#,,,,,,,,,,,,,,,,,,#",
        "#,,,,,,,,,,,,,,,,,,#",
        "#,,,,,,,,,,,,,,,,,,#",
        "####################",
    ],
    "PortMaracas_Gates": [
        "####################",
        "#..................#",
        "#...T..........T...#",
        "#..................#",
        "#......,,,,,,......#",
        "#......,....,......#",
        "#......,....,..R...#",
        "#......,,,,,,......#",
        "#..................#",
        "#..T...........T...#",
        "#..................#",
        "#..................#",
        "#..R...............#",
        "#..................#",
        "####################",
    ],
}


def layer(rows, index_of):
    def pixel(x, y):
        i = index_of(rows[y][x])
        return PALETTE[i] + (255,) if i is not None else BLACK
    return pixel


for name, rows in MAPS.items():
    w, h = len(rows[0]), len(rows)
    assert all(len(r) == w for r in rows), name
    floor = max(".,", key="".join(rows).count)  # the ground under an NPC
    save("Maps/Layouts/Layer1(Ground)/" + name, w, h, layer(rows, lambda c: 2 if c == "#" else 1 if (floor if c.isdigit() else c) == "," else 0))
    save("Maps/Layouts/Layer2(Overlay)/" + name, w, h, layer(rows, lambda c: 0 if c == "*" else None))
    save("Maps/Layouts/Layer3(Objects)/" + name, w, h, layer(rows, lambda c: {"T": 0, "R": 1}.get(c)))
    save("Maps/Layouts/Layer4(Events)/" + name, w, h, layer(rows, lambda c: int(c) if c.isdigit() else None))
    save("Maps/Layouts/Layer5(Collision)/" + name, w, h, lambda x, y: (255, 255, 255, 255) if rows[y][x] == "#" else BLACK)
