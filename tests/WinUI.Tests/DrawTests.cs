using System.Drawing;
using WinUI.Draw;
using Xunit;

namespace WinUI.Tests
{
    public class DrawTests
    {
        const string Pre = "#2\np:logo http://127.0.0.1/logo.png\np:bad\n-s:1\n"
            + "f:box -t r -p @i0,@i1,@i2,@i3 -f 1 -c #0000FF -fc #0000FF -w 1\n"
            + "f:oval -t e -p @f0,@f1,@f2,@f3 -f 1 -c #FF0000 -fc #FF0000 -w 1\n"
            + "f:bar -t l -p @w0,@h1,@w2,@h1 -c #00FF00 -w 6\n"
            + "f:tri -t p -p @i0,@i1,@o2,@i1,@i0,@o3 -f 1 -c #FFFF00 -fc #FFFF00 -w 1\n"
            + "f:cur -t r -p mx,my,@o0,@o1 -f 1 -c #FF00FF -fc #FF00FF -w 1\n"
            + "f:label -t t -p @i0,@i1,@i2,@i3 -c #FFFFFF\n"
            + "f:ring -t e -p @o0,@o1,@o2,@o3 -f 1 -c #FFFFFF -fc #00FFFF -w 5\n"
            + "s:0.5\nf:half -t r -p @i0,@i1,@i2,@i3 -f 1 -c #FFFFFF -fc #FFFFFF -w 1\n"
            + "s:1\nf:bad -t r -p @i0,@i1,@i2,@i3\n";

        const string Params = "[{'fn':'box','i':[10,10,50,50]},{'fn':'oval','f':[60.7,10,100,50]},"
            + "{'fn':'bar','f':[0.375,0.5,0.625]},{'fn':'tri','i':[200,10,60,60]},{'fn':'cur','i':[20,20]},"
            + "{'fn':'label','s':['WWWWWWWW','ll'],'i':[10,150,150,200]},{'fn':'ring','i':[270,80,40,30]},"
            + "{'fn':'half','i':[200,180,300,230]},{'fn':'bad'}]";

        [Fact]
        public void FromStringReadsVersionPicturesAndLayers()
        {
            PreDef pre = PreDefHelpers.FromString(Pre);
            Assert.Equal(2, pre.Version);
            Assert.Equal(2, pre.Pictures.Count);
            Assert.Equal("logo", pre.Pictures[0].Name);
            Assert.Equal("http://127.0.0.1/logo.png", pre.Pictures[0].Url);
            Assert.Null(pre.Pictures[1].Name);
            // Each "s:" line starts a layer with that opacity, giving three layers.
            Assert.Equal(new[] { 1f, 0.5f, 1f }, pre.SLayers.ConvertAll(l => l.Opacity));
            Function tri = pre.SLayers[0].FuncList[3];
            Assert.Equal("tri", tri.Name);
            Assert.Equal(DrawType.Polygon, tri.Type);
            Assert.True(tri.IsFill);
            Assert.Equal(Color.Yellow.ToArgb(), tri.FillColor.ToArgb());
            Assert.Equal(1, tri.PenWidth);
            // "@o2" parses into type 'o' with index 2.
            Assert.Equal(new FPosition { Type = 'o', Index = 2 }, tri.Pos[2]);
            // "mx" parses into type 'x' with no index.
            Assert.Equal(new FPosition { Type = 'x' }, pre.SLayers[0].FuncList[4].Pos[0]);
            Assert.Equal(DrawType.Text, pre.SLayers[0].FuncList[5].Type);
        }

        [Fact]
        public void FromStringWithoutLayerSectionGivesAnEmptyPreDef()
        {
            PreDef pre = PreDefHelpers.FromString("#2\np:logo http://127.0.0.1/logo.png\n");
            // Without an "s:" line even the version and pictures already read are dropped.
            Assert.Equal(0, pre.Version);
            Assert.Empty(pre.Pictures);
            Assert.Empty(pre.SLayers);
        }

        [Fact]
        public void TheDisplayDrawsEachShapeWithItsLayersOpacity()
        {
            using (Rig rig = new Rig())
            {
                ulong h = rig.Window(100, 100, 420, 340);
                // The pointer is placed before drawing and then moved, so "cur" is drawn at the
                // moved pointer: client 251,151 plus its 20x20 size covers screen 360,260.
                Rig.Xdotool("mousemove 350 250");
                rig.Call("SetDrawPre", h, "a", Pre);
                rig.Call("SetDrawParams", h, "a", Params);
                Rig.Xdotool("mousemove 351 251");
                using (Bitmap screen = Rig.Screen())
                {
                    Assert.Equal(Color.FromArgb(0, 0, 255), screen.GetPixel(130, 130));
                    Assert.Equal(Color.FromArgb(255, 0, 0), screen.GetPixel(180, 130));
                    Assert.Equal(Color.FromArgb(0, 255, 0), screen.GetPixel(260, 220));
                    Assert.Equal(Color.FromArgb(255, 255, 0), screen.GetPixel(315, 125));
                    Assert.Equal(Color.FromArgb(255, 0, 255), screen.GetPixel(360, 260));
                    // Just left of and above the moved pointer, so nothing from "cur" may be left
                    // there.
                    Assert.Equal(Color.FromArgb(0, 0, 0), screen.GetPixel(345, 245));
                    Assert.Equal(Color.FromArgb(255, 255, 255), screen.GetPixel(368, 195));
                    Assert.Equal(Color.FromArgb(0, 255, 255), screen.GetPixel(390, 195));
                    // White at the "half" layer's 0.5 opacity over black gives red near 127.
                    Assert.InRange(screen.GetPixel(350, 305).R, 126, 128);
                    // Glyph positions depend on the font, so any bright pixel in the label's band
                    // counts as text.
                    bool text = false;
                    for (int x = 110; x < 250; x++)
                    {
                        for (int y = 250; y < 265; y++)
                        {
                            text |= screen.GetPixel(x, y).R > 128;
                        }
                    }
                    Assert.True(text);
                }
                rig.Call("CloseDraw", h, "a");
                using (Bitmap screen = Rig.Screen())
                {
                    Assert.Equal(Color.FromArgb(0, 0, 0), screen.GetPixel(130, 130));
                }
            }
        }
    }
}
