using System;
using System.Globalization;

// The cab screen's picture: a side view of the boom, arm and bucket over the ground, the bucket's
// height over the ground, the speed, and a top view of the cab against the tracks.

namespace DrivableExcavator.Logic
{
    public sealed class ScreenPicture
    {
        public static readonly (byte R, byte G, byte B) Back = (10, 12, 16);
        static readonly (byte R, byte G, byte B) Ground = (90, 130, 70);
        static readonly (byte R, byte G, byte B) Linkage = (240, 190, 40);
        static readonly (byte R, byte G, byte B) Text = (210, 225, 210);
        static readonly (byte R, byte G, byte B) Pressing = (235, 40, 30);
        static readonly (byte R, byte G, byte B) Tracks = (130, 130, 130);

        // Where things sit, in pixels counted from the left and from the bottom row: the machine's
        // centre over the ground in the side view, the numbers' top rows, and the dial's centre.
        const int OriginX = 24, GroundRow = 40;
        const int SpeedTop = 157, HeightTop = 143;
        const int DialX = 80, DialY = 144;

        // Each glyph pixel is drawn as a Dot x Dot block, so a 3x5 glyph takes 6x10 pixels.
        const int Dot = 2;
        const string Glyphs = "0123456789-.";

        // The 3x5 glyphs, read from the top row down, three bits a row, the left pixel the highest.
        static readonly ushort[] Font =
        {
            0b111_101_101_101_111, 0b010_110_010_010_111, 0b111_001_111_100_111, 0b111_001_111_001_111,
            0b101_101_111_001_001, 0b111_100_111_001_111, 0b111_100_111_101_111, 0b111_001_001_001_001,
            0b111_101_111_101_111, 0b111_101_111_001_111, 0b000_000_111_000_000, 0b000_000_000_000_010,
        };

        readonly int _width, _height;

        public ScreenPicture(int width, int height)
        {
            _width = width;
            _height = height;
            Pixels = new byte[width * height * 4];
        }

        // RGBA32, four bytes a pixel; the first row is the bottom row of the picture, as
        // Texture2D.LoadRawTextureData takes it.
        public byte[] Pixels { get; }

        // Every pixel set to c.
        public void Clear((byte R, byte G, byte B) c)
        {
            for (int y = 0; y < _height; y++)
            {
                for (int x = 0; x < _width; x++)
                {
                    Set(x, y, c);
                }
            }
        }

        // The whole picture drawn afresh from the state, the side view at pixelsPerMetre.
        public void Draw(ScreenState state, float pixelsPerMetre)
        {
            Clear(Back);

            // A side-view point in pixels. Example: at 5 pixels a metre, 3 m forward and 1 m up is
            // (24 + 15, 40 + 5) = (39, 45).
            (int X, int Y) At((float X, float Y) p) => (ToPixel(OriginX, p.X * pixelsPerMetre), ToPixel(GroundRow, p.Y * pixelsPerMetre));

            // The ground: level under the tracks from the left edge to the machine's centre, straight
            // from there to the ground under the bucket, then level to the right edge.
            var centre = At((0f, 0f));
            var under = At((state.BucketTip.X, state.GroundUnderBucket));
            Line((0, GroundRow), centre, Ground);
            Line(centre, under, Ground);
            Line(under, (_width - 1, under.Y), Ground);

            // The boom, the arm and the bucket, pivot to pivot and on to the bucket's tip.
            Line(At(state.BoomPivot), At(state.ArmPivot), Linkage);
            Line(At(state.ArmPivot), At(state.BucketPivot), Linkage);
            Line(At(state.BucketPivot), At(state.BucketTip), Linkage);

            // The speed in km/h: 5 m/s shows as 18.0. Under it the bucket's height in metres, red while
            // the bucket presses the ground.
            Number(state.Speed * 3.6f, SpeedTop, Text);
            Number(state.BucketHeight, HeightTop, state.BucketPressing ? Pressing : Text);

            // The dial: the tracks seen from above, their front up, and a line from the middle where
            // the cab points. Yaw turns clockwise seen from above, so 90 points right: (80 + 11, 144).
            Line((DialX - 5, DialY - 8), (DialX + 5, DialY - 8), Tracks);
            Line((DialX + 5, DialY - 8), (DialX + 5, DialY + 8), Tracks);
            Line((DialX + 5, DialY + 8), (DialX - 5, DialY + 8), Tracks);
            Line((DialX - 5, DialY + 8), (DialX - 5, DialY - 8), Tracks);
            float yaw = (float)(state.Pose.Yaw * Math.PI / 180.0);
            Line((DialX, DialY), (ToPixel(DialX, 11f * (float)Math.Sin(yaw)), ToPixel(DialY, 11f * (float)Math.Cos(yaw))), Linkage);
        }

        // A pixel coordinate offset from start, rounded. The offset is held within 1000 pixels, so a
        // huge scale cannot make a line take millions of steps. Example: start 24, offset 15.4 gives 39.
        static int ToPixel(int start, float offset)
        {
            return start + (int)Math.Round(Math.Clamp(offset, -1000f, 1000f));
        }

        // The value with one decimal at the left edge, its top row at top. Rounded first and zero
        // added, so -0.04 shows as 0.0 rather than -0.0.
        void Number(float value, int top, (byte R, byte G, byte B) c)
        {
            string text = ((float)Math.Round(value, 1) + 0f).ToString("0.0", CultureInfo.InvariantCulture);
            // Each glyph is 3 dots and a gap wide: "-12.3" starts at 2 and ends at 2 + 5 x 8 = 42.
            for (int i = 0; i < text.Length; i++)
            {
                int g = Glyphs.IndexOf(text[i]);
                if (g >= 0)
                {
                    Glyph(Font[g], 2 + i * 4 * Dot, top, c);
                }
            }
        }

        // One glyph, its top-left dot at (left, top), each lit dot a Dot x Dot block.
        void Glyph(ushort bits, int left, int top, (byte R, byte G, byte B) c)
        {
            for (int row = 0; row < 5; row++)
            {
                for (int col = 0; col < 3; col++)
                {
                    // Bit 14 is the top-left dot, bit 0 the bottom-right.
                    if ((bits >> (14 - row * 3 - col) & 1) == 0)
                    {
                        continue;
                    }
                    for (int d = 0; d < Dot * Dot; d++)
                    {
                        Set(left + col * Dot + d % Dot, top - row * Dot - d / Dot, c);
                    }
                }
            }
        }

        // Bresenham's line from a to b, both ends drawn. Example: (0, 0) to (4, 2) lights (0, 0),
        // (1, 1), (2, 1), (3, 2), (4, 2).
        void Line((int X, int Y) a, (int X, int Y) b, (byte R, byte G, byte B) c)
        {
            int dx = Math.Abs(b.X - a.X), sx = a.X < b.X ? 1 : -1;
            int dy = -Math.Abs(b.Y - a.Y), sy = a.Y < b.Y ? 1 : -1;
            int err = dx + dy;
            while (true)
            {
                Set(a.X, a.Y, c);
                if (a.X == b.X && a.Y == b.Y)
                {
                    return;
                }
                // The error says whether the next step goes along x, along y, or both.
                int e2 = 2 * err;
                if (e2 >= dy)
                {
                    err += dy;
                    a.X += sx;
                }
                if (e2 <= dx)
                {
                    err += dx;
                    a.Y += sy;
                }
            }
        }

        // One pixel, y counted up from the bottom row; off the screen it is skipped.
        void Set(int x, int y, (byte R, byte G, byte B) c)
        {
            if (x < 0 || y < 0 || x >= _width || y >= _height)
            {
                return;
            }
            int i = (y * _width + x) * 4;
            Pixels[i] = c.R;
            Pixels[i + 1] = c.G;
            Pixels[i + 2] = c.B;
            // Every pixel is opaque.
            Pixels[i + 3] = 255;
        }
    }
}
