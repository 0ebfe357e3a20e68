#!/usr/bin/env python3
"""Stand-in for the effect compiler: writes Content/Effect1.xnb.

MonoGame builds .fx files only through Windows' shader compiler, which these machines lack, and
the game's own shader source is missing. This writes a compiled MonoGame effect (MGFX version 11,
OpenGL profile) in an XNB file instead: every technique the game names has one pass with no
shaders, so SpriteBatch keeps its own shaders and sprites draw plainly, and one float parameter
"frame" takes the values the game sets. Run: python3 stubs/make_effect1.py
"""
import os
import struct

TECHNIQUES = ["ColorSlide", "ColorSlideC4", "ColorSlideX", "ColorSlideBlueX", "ColorSlidePulse"]
OUT = os.path.join(os.path.dirname(os.path.abspath(__file__)), "..", "TwinStickShooter", "Content", "Effect1.xnb")


def seven_bit(n):
    out = b""
    while n >= 0x80:
        out += bytes([(n & 0x7F) | 0x80])
        n >>= 7
    return out + bytes([n])


def text(s):
    data = s.encode("utf-8")
    return seven_bit(len(data)) + data


def i32(n):
    return struct.pack("<i", n)


def mgfx():
    body = b"MGFX" + bytes([11, 0]) + i32(0x45314654) + i32(0) + i32(0)
    # One parameter: float "frame" (class Scalar, type Single, 1x1, no annotations or members).
    body += i32(1) + bytes([0, 3]) + text("frame") + text("") + i32(0) + bytes([1, 1]) + i32(0) + i32(0)
    body += struct.pack("<f", 0.0)
    body += i32(len(TECHNIQUES))
    for name in TECHNIQUES:
        # One pass, no vertex or pixel shader, no blend, depth-stencil or rasterizer state.
        body += text(name) + i32(0) + i32(1) + text("P0") + i32(0) + i32(-1) + i32(-1) + bytes([0, 0, 0])
    return body + b"MGFX"


def xnb(payload):
    reader = "Microsoft.Xna.Framework.Content.EffectReader, MonoGame.Framework"
    content = seven_bit(1) + text(reader) + i32(0) + seven_bit(0) + seven_bit(1) + i32(len(payload)) + payload
    return b"XNBd" + bytes([5, 0]) + i32(10 + len(content)) + content


if __name__ == "__main__":
    with open(OUT, "wb") as f:
        f.write(xnb(mgfx()))
