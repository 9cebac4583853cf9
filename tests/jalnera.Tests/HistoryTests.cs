/*
 * Checks the History line list: re-adding a line moves it to the end, WGore and WDol step through
 * lines and wrap at either end, an empty history yields an empty string, and WyszukajWzorzec
 * filters lines by substring.
 */
using Xunit;

namespace jalnera.Tests
{
    public class HistoryTests
    {
        [Fact]
        public void Dodaj_PrzenosiPowtorzonaLinieNaKoniec()
        {
            History historia = new History();
            historia.Dodaj("a");
            historia.Dodaj("b");
            historia.Dodaj("a");

            // The second "a" replaces the first instead of being stored twice, so only two entries
            // remain.
            Assert.Equal(new[] { "b", "a" }, historia.PobierzWartosci());
        }

        [Fact]
        public void WGoreIWDol_ChodzaPoLiniachIZawijaja()
        {
            History historia = new History();
            historia.Dodaj("a");
            historia.Dodaj("b");
            historia.Dodaj("c");

            // WGore starts at the newest line, "c", and after the oldest, "a", wraps back to "c".
            Assert.Equal(new[] { "c", "b", "a", "c" }, new[] { historia.WGore(), historia.WGore(), historia.WGore(), historia.WGore() });

            // Adding a line resets the position, so the WDol calls that follow start from the
            // oldest line "a" instead of continuing from the last WGore.
            historia.Dodaj("d");
            Assert.Equal(new[] { "a", "b", "c", "d", "a" }, new[] { historia.WDol(), historia.WDol(), historia.WDol(), historia.WDol(), historia.WDol() });
        }

        [Fact]
        public void PustaHistoria_DajePustyNapis()
        {
            History historia = new History();

            Assert.Equal("", historia.WGore());
            Assert.Equal("", historia.WDol());
        }

        [Fact]
        public void WyszukajWzorzec_ZnajdujeLinieZawierajaceWzorzec()
        {
            History historia = new History();
            historia.Dodaj("AT+CSQ");
            historia.Dodaj("ATZ");
            historia.Dodaj("AT+CREG?");

            // "ATZ" has no "+C" and is dropped, and the matches keep their insertion order.
            Assert.Equal(new[] { "AT+CSQ", "AT+CREG?" }, historia.WyszukajWzorzec("+C"));
        }
    }
}
