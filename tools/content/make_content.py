#!/usr/bin/env python3
"""Writes the placeholder content under Content/ as MonoGame DesktopGL .xnb files.

Art, sound and music are not in the source, so: textures are one flat colour each
(Texture2DReader, SurfaceFormat.Color, premultiplied alpha as MonoGame's pipeline
makes it), sound effects are 0.1 s of silence (SoundEffectReader, PCM), songs name
a 30 s silent Ogg Vorbis file beside them (SongReader; oggenc from vorbis-tools),
titleShader is a plain OpenGL MGFX effect (EffectReader) that draws its sprite, and
the three SpriteFonts are DejaVu fonts built by MonoGame's content builder (mgcb).

Usage: python3 tools/content/make_content.py [--no-fonts]
"""
import os, shutil, struct, subprocess, sys, tempfile, zlib

HERE = os.path.dirname(os.path.abspath(__file__))
OUT = os.path.join(HERE, '..', '..', 'Content')
RD = 'Microsoft.Xna.Framework.Content.'


def s7(s):  # .NET BinaryWriter string: 7-bit encoded length, then UTF-8
    b, n, out = s.encode(), len(s.encode()), b''
    while n >= 0x80:
        out += bytes([n & 0x7f | 0x80]); n >>= 7
    return out + bytes([n]) + b


def xnb(name, readers, body):
    data = bytes([len(readers)]) + b''.join(s7(RD + r) + struct.pack('<i', 0) for r in readers)
    data += b'\x00' + b'\x01' + body  # no shared resources; the asset uses reader 1
    path = os.path.join(OUT, name + '.xnb')
    os.makedirs(os.path.dirname(path), exist_ok=True)
    with open(path, 'wb') as f:
        f.write(b'XNBd\x05\x00' + struct.pack('<I', 10 + len(data)) + data)


# ---- textures: name -> (width, height, (r, g, b, a)); optional 5th: frame (border px, centre alpha)
P = [(255, 40, 40), (60, 90, 255), (40, 220, 40), (255, 230, 0)]  # player colours: red blue green yellow
T = {
    'Textures/Tiles/default': (24, 24, (95, 100, 115, 255)),    # unrevealed: slate grey
    'Textures/Tiles/blank': (24, 24, (225, 225, 225, 255)),     # revealed empty: near white
    'Textures/Tiles/flag': (24, 24, (230, 20, 20, 255)),
    'Textures/Tiles/bomb': (24, 24, (0, 0, 0, 255)),
    'Textures/Tiles/bomb_wrong': (24, 24, (255, 140, 0, 255)),  # orange
    'Textures/Tiles/gem': (24, 24, (0, 220, 190, 255)),         # teal
    'Textures/Tiles/filled': (24, 24, (55, 55, 65, 255)),
    'Textures/title': (1020, 200, (150, 110, 30, 255)),  # logo, drawn additively at (130,0)
    'Textures/title1': (64, 64, (255, 255, 255, 255)),   # only bound to texture slot 1
    'Textures/background': (128, 72, (22, 32, 60, 255)),
    'Textures/Bomb/Spiky': (512, 512, (255, 255, 255, 255)),  # origin (256,256), tinted dark
    'Textures/DefaultGamerPicture': (64, 64, (120, 140, 170, 255)),
    'Textures/voice': (48, 48, (255, 255, 255, 90)),
    'Textures/BGShapes/singlepixel': (1, 1, (255, 255, 255, 255)),
    'Textures/HUD/whitePixel': (1, 1, (255, 255, 255, 255)),
    'Textures/HUD/hudbomb': (24, 24, (210, 210, 210, 255)),   # tinted by player colour
    'Textures/HUD/hudlives': (24, 24, (255, 255, 255, 255)),  # tinted by player colour
    'Textures/HUD/brightGem': (24, 24, (160, 255, 240, 255)),
    'Textures/Menu/xToBuy': (166, 32, (40, 150, 40, 230)),   # drawn at (810,525)
    'Textures/Menu/gameFull': (330, 32, (170, 30, 30, 230)),  # drawn at (475,525)
    'Textures/Menu/backButton': (184, 24, (170, 40, 40, 220)),
    'Textures/Menu/backButton2': (220, 24, (170, 40, 40, 220)),
    'Textures/Menu/left': (24, 24, (240, 240, 240, 255)),
    'Textures/Menu/right': (24, 24, (240, 240, 240, 255)),
    'Textures/Menu/menuButtonA3': (24, 24, (40, 180, 40, 255)),
    'Textures/Menu/menuButtonB3': (24, 24, (200, 30, 30, 255)),
    'Textures/Menu/menuButtonX3': (24, 24, (30, 80, 220, 255)),
    'Textures/Menu/menuButtonY3': (24, 24, (230, 200, 0, 255)),
    'Textures/Menu/startButton': (24, 24, (200, 200, 200, 255)),
    'Textures/Menu/startButtonDisabled': (24, 24, (90, 90, 90, 160)),
    'explosion': (128, 128, (255, 160, 60, 160)),   # particles, scaled 0.15-0.4
    'smoke': (128, 128, (110, 110, 110, 70)),
    'gemExplosion': (128, 128, (110, 255, 255, 160)),
    'winParticle': (128, 128, (255, 255, 255, 170)),
}
for i, (r, g, b) in enumerate([(170, 210, 255), (140, 185, 245), (115, 160, 235), (90, 135, 220),
                               (70, 110, 200), (50, 85, 180), (35, 60, 155), (20, 40, 120)]):
    T['Textures/Tiles/' + 'one two three four five six seven eight'.split()[i]] = (24, 24, (r, g, b, 255))
for i, c in enumerate(P):
    n = str(i + 1)
    T['Textures/Tiles/selection' + n] = (24, 24, c + (255,), (3, 60))       # cursor: frame, faint centre
    T['Textures/Tiles/blank_' + 'red blue green yellow'.split()[i]] = (24, 24, c + (110,))  # zone overlay
    T['Textures/HUD/Player%sBG' % n] = (240, 64, c + (90,))
    T['Textures/HUD/gamerpicBorderP' + n] = (52, 52, c + (255,))
    T['Textures/HUD/gamerpicBorderP%sGlow' % n] = (60, 60, c + (90,))
for i, c in enumerate([(200, 60, 60), (60, 160, 70), (60, 100, 210), (210, 180, 40)]):
    T['Textures/Menu/menu%d' % (i + 1)] = (24, 24, c + (255,))                       # menu option
    T['Textures/Menu/menu%db' % (i + 1)] = (24, 24, tuple(min(255, v + 70) for v in c) + (255,))
for i in range(8):
    T['Textures/Bomb/bomb0%d' % i] = (32, 32, (40, 40, 40, 255))
for i in range(3):
    T['Textures/BGShapes/Pattern%d' % (i + 1)] = (256, 256, (255, 255, 255, (96, 64, 128)[i]))
glyphs = [chr(c) for c in range(65, 91)] + [str(d) for d in range(10)] + \
         'Asterisk Colon Dash Period Slash LeftParen RightParen'.split()
for g in glyphs:
    T['Textures/Menu/text' + g] = (24, 24, (250, 240, 200, 255))  # menu board letters: cream


def texture(name, w, h, rgba, frame=None):
    def px(c):  # premultiplied alpha
        return bytes([c[0] * c[3] // 255, c[1] * c[3] // 255, c[2] * c[3] // 255, c[3]])
    if frame:
        edge, inner = px(rgba), px(rgba[:3] + (frame[1],))
        k = frame[0]
        rows = [edge * w if y < k or y >= h - k else edge * k + inner * (w - 2 * k) + edge * k
                for y in range(h)]
        pixels = b''.join(rows)
    else:
        pixels = px(rgba) * (w * h)
    body = struct.pack('<iiiii', 0, w, h, 1, len(pixels)) + pixels  # SurfaceFormat.Color, 1 level
    xnb(name, ['Texture2DReader'], body)


# ---- sound effects: WAVEFORMATEX (PCM, mono, 22050 Hz, 16 bit) + 0.1 s of zero samples
def sound(name, ms=100):
    rate, n = 22050, 22050 * ms // 1000
    fmt = struct.pack('<hhiihhh', 1, 1, rate, rate * 2, 2, 16, 0)
    body = struct.pack('<i', len(fmt)) + fmt + struct.pack('<i', n * 2) + bytes(n * 2)
    xnb(name, ['SoundEffectReader'], body + struct.pack('<iii', 0, n, ms))


# ---- songs: the xnb names "<asset>.ogg" beside it, then the duration as an Int32 object
def song(name, seconds=30):
    ogg = os.path.join(OUT, name + '.ogg')
    os.makedirs(os.path.dirname(ogg), exist_ok=True)
    subprocess.run(['oggenc', '-Q', '-r', '-B', '16', '-C', '1', '-R', '22050', '-q', '0',
                    '--serial', '1', '-o', ogg, '-'], input=bytes(22050 * 2 * seconds), check=True)
    body = s7(os.path.basename(ogg)) + b'\x02' + struct.pack('<i', seconds * 1000)
    xnb(name, ['SongReader', 'Int32Reader'], body)


# ---- titleShader: MGFX v10, OpenGL profile; GLSL written like MonoGame's SpriteEffect.ogl
VS = b'''#ifdef GL_ES
precision highp float;
precision mediump int;
#endif

uniform vec4 vs_uniforms_vec4[2];
uniform vec4 posFixup;
#define ViewportSize vs_uniforms_vec4[0]
#define animationFactor vs_uniforms_vec4[1].x
attribute vec4 vs_v0;
attribute vec4 vs_v1;
attribute vec4 vs_v2;
varying vec4 vFrontColor;
varying vec4 vTexCoord0;

void main()
{
	gl_Position = vec4(vs_v0.xy / ViewportSize.xy * vec2(2.0, -2.0) + vec2(-1.0, 1.0), vs_v0.z, 1.0);
	vFrontColor = vs_v1;
	vTexCoord0 = vec4(vs_v2.xy, animationFactor, 0.0);
	gl_Position.y = gl_Position.y * posFixup.y;
	gl_Position.xy += posFixup.zw * gl_Position.ww;
	gl_Position.z = gl_Position.z * 2.0 - gl_Position.w;
}
'''
PS = b'''#ifdef GL_ES
precision mediump float;
precision mediump int;
#endif

uniform sampler2D ps_s0;
varying vec4 vFrontColor;
varying vec4 vTexCoord0;

void main()
{
	gl_FragColor = texture2D(ps_s0, vTexCoord0.xy) * vFrontColor;
}
'''


def effect(name):
    i32 = lambda v: struct.pack('<i', v)
    e = i32(1) + s7('vs_uniforms_vec4') + struct.pack('<h', 32) + i32(2) \
        + i32(0) + struct.pack('<H', 0) + i32(1) + struct.pack('<H', 16)  # cbuffer: params 0,1
    e += i32(2)
    # shader 0: pixel; one 2D sampler ps_s0 in texture slot 0, bound to parameter 2 (Texture)
    e += b'\x00' + i32(len(PS)) + PS + b'\x01' + bytes([0, 0, 0, 0]) + s7('ps_s0') + b'\x02' + b'\x00' + b'\x00'
    # shader 1: vertex; uses cbuffer 0; attributes position, color, texcoord
    e += b'\x01' + i32(len(VS)) + VS + b'\x00' + b'\x01\x00' + b'\x03' + b''.join(
        s7('vs_v%d' % u) + bytes([u, 0]) + struct.pack('<h', 0) for u in range(3))

    def param(cls, typ, pname, rows, cols):
        data = struct.pack('<%df' % (rows * cols), *[0.0] * (rows * cols)) if typ == 3 else b''
        return bytes([cls, typ]) + s7(pname) + s7('') + i32(0) + bytes([rows, cols]) + i32(0) + i32(0) + data
    e += i32(3) + param(1, 3, 'ViewportSize', 1, 2) + param(0, 3, 'animationFactor', 1, 1) \
        + param(3, 7, 'Texture', 0, 0)
    e += i32(1) + s7('Technique1') + i32(0) + i32(1) + s7('Pass1') + i32(0) + i32(1) + i32(0) + b'\x00\x00\x00'
    key = struct.unpack('<i', struct.pack('<I', zlib.crc32(e)))[0]
    mgfx = b'MGFX' + bytes([10, 0]) + i32(key) + e + b'MGFX'
    xnb(name, ['EffectReader'], i32(len(mgfx)) + mgfx)


# ---- SpriteFonts: built by MonoGame's content builder from fonts/*.spritefont
FONTS = {'Font': 'Font', 'FontArialHud': 'FontArialHud', 'DigitalFont': 'Textures/Font/DigitalFont'}


def fonts():
    mgcb = shutil.which('mgcb') or os.path.expanduser('~/.dotnet/tools/mgcb')
    if not os.path.exists(mgcb):
        sys.exit('mgcb not found: dotnet tool install -g dotnet-mgcb --version 3.8.3')
    with tempfile.TemporaryDirectory() as tmp:
        args = [mgcb, '/quiet', '/platform:DesktopGL', '/outputDir:' + tmp + '/out',
                '/intermediateDir:' + tmp + '/obj', '/workingDir:' + os.path.join(HERE, 'fonts'),
                '/importer:FontDescriptionImporter', '/processor:FontDescriptionProcessor']
        args += ['/build:%s.spritefont;%s.xnb' % (src, dst) for src, dst in FONTS.items()]
        subprocess.run(args, check=True)
        for dst in FONTS.values():
            os.makedirs(os.path.dirname(os.path.join(OUT, dst)), exist_ok=True)
            shutil.copyfile(os.path.join(tmp, 'out', dst + '.xnb'), os.path.join(OUT, dst + '.xnb'))


if __name__ == '__main__':
    for n, spec in sorted(T.items()):
        texture(n, *spec)
    for n in 'bombExplode gemSmallSound gemSound menuBack menuMove menuSelect timeSound'.split():
        sound('SFX/' + n)
    for n in 'MinesweeperCredits MinesweeperGame1 MinesweeperGame2 MinesweeperMenu'.split():
        song('Music/' + n)
    effect('titleShader')
    if '--no-fonts' not in sys.argv:
        fonts()
