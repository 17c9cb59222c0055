/*
 * Exercises the model rules the desktop program relies on: card lookup by full and short number,
 * handing cards to employees and taking them back, the first free card number, access rights per
 * reader, and the texts built for time zones, scanner items, events and controller errors. Tests
 * that touch the database call Base.Open() first. Others fill static lists such as Card.mList or
 * AccessControl.mList directly, and those lists stay filled for whichever test runs next.
 */
using System.Collections.Generic;
using PelviRel;
using Xunit;
using TimeZone = PelviRel.TimeZone;

namespace ControlExpertService.Tests
{
    // the rules and texts the desktop program takes from the model classes
    public class RulesTests
    {
        [Fact]
        public void CardsAreFoundByFullAndShortNumber()
        {
            Base.Open();
            // The short lookups below expect the short number to be the low 24 bits: 0x51A2B3C
            // gives 0x1A2B3C and 0x2000001 gives 1.
            Card full = Base.AddCard(0x51A2B3C);
            Card other = Base.AddCard(0x2000001);
            Base.AddCard(0x3000005);
            Assert.Same(full, Card.GetNumber(0x51A2B3C));
            // GetNumber matches the full number only, so the short form alone finds nothing.
            Assert.Null(Card.GetNumber(0x1A2B3C));
            Assert.Same(full, Card.GetNumberShort(0x1A2B3C));
            Assert.Same(other, Card.GetNumberShort(1));
            // The long overload of Get still finds the card when it is given the short form.
            Assert.Same(full, Card.Get(0x1A2B3CL));
            Assert.True(Card.Exist(0x2000001));
            Assert.False(Card.Exist(1));
            // After Select the short lookup must still return a card that carries the full number.
            Card.Select();
            Assert.Equal(0x51A2B3C, Card.GetNumberShort(0x1A2B3C).mNumber);
        }

        [Fact]
        public void CardsAreGivenToAndTakenFromEmployees()
        {
            Base.Open();
            // Inserted in this order the two employees get ids 1 and 2, which Get and the Employee
            // column check below rely on.
            Base.Query("Expert", "INSERT INTO Employees (FirstName, LastName) VALUES ('Jan', 'Kowalski'), ('Anna', 'Nowak')");
            Employee.Select();
            Employee jan = Employee.Get(1), anna = Employee.Get(2);
            Card card = Base.AddCard(1);
            Card free = Base.AddCard(2);
            free.mVirtualNumber = "12";
            // Giving the card to a second employee must take it out of the first one's mCards.
            card.Set(jan);
            card.Set(anna);
            Assert.Empty(jan.mCards);
            // Only the card with no employee counts as free.
            Assert.Equal(new[] { free }, Card.GetFree());
            Assert.Equal("2", Base.Query("Expert", "SELECT Employee FROM Cards WHERE Id = " + card.mId));
            // Free must reset the use count as well, so it is set to 3 first to make the reset
            // visible.
            card.mUseCount = 3;
            card.Free();
            Assert.Equal(new object[] { null, 0, 0 }, new object[] { card.mEmployee, card.mUseCount, anna.mCards.Count });
            Assert.Equal("", Base.Query("Expert", "SELECT Employee FROM Cards WHERE Id = " + card.mId));
            card.Set(anna);
            // FreeEmployee clears the card's employee and the base column but, unlike Free, leaves
            // the card in anna.mCards.
            card.FreeEmployee();
            Assert.Equal(new object[] { null, 1 }, new object[] { card.mEmployee, anna.mCards.Count });
            Assert.Equal("", Base.Query("Expert", "SELECT Employee FROM Cards WHERE Id = " + card.mId));
            // 13 is one past "12", the only virtual number set.
            Assert.Equal(13, Card.GetNextFreeVirtualNumber());
        }

        [Fact]
        public void FirstFreeCardNumberFillsTheFirstGap()
        {
            // Each list holds the numbers in use: an empty list or one starting at 2 gives 1,
            // {1,2,4} gives the gap 3, and {1,2} gives the next number 3.
            var cases = new[] { new List<int>(), new List<int> { 2, 3 }, new List<int> { 1, 2, 4 }, new List<int> { 1, 2 } };
            Assert.Equal(new[] { 1, 1, 3, 3 }, System.Array.ConvertAll(cases, Card.GetFirstFreeCardNumber));
            // GetFirstFreeCardNumber also inserts the number it returns into the list in order, so
            // {1,2,4} becomes {1,2,3,4}.
            Assert.Equal(new[] { 1, 2, 3, 4 }, cases[2]);
        }

        [Fact]
        public void AccessRightsAreAuthorizedAndAssigned()
        {
            Base.Open();
            // A time zone named in mReaders is written out as its mCode.
            TimeZone.mList.Add(new TimeZone { mName = "Zmiana", mCode = "7" });
            Card card = new Card(), stranger = new Card();
            Scanner scanner = new Scanner();
            scanner.AddItem(new ScannerItem { mReader = 2 });
            // mReaders holds one entry per reader: "1" and "0" pass through unchanged, a known
            // time zone name becomes its code "7", and an unknown name gives an empty string.
            AccessControl access = new AccessControl { mCard = card, mScanner = scanner, mReaders = new[] { "1", "0", "Zmiana", "Nocna", "", "" } };
            Assert.Equal(new[] { "1", "0", "7", "" }, new[] { access.GetAuthorize(0), access.GetAuthorize(1), access.GetAuthorize(2), access.GetAuthorize(3) });
            AccessControl.mList.Add(access);
            // The only item sits on reader 2, and assignment turns true only once entry 1 changes
            // to "1", so that entry is the one checked for it.
            Assert.False(AccessControl.IsAssigned(card));
            access.mReaders[1] = "1";
            Assert.True(AccessControl.IsAssigned(card));
            Assert.True(AccessControl.IsAssigned(scanner, card));
            Assert.False(AccessControl.IsAssigned(scanner, stranger));
            Assert.Same(access, AccessControl.Get(card, scanner));
            // For a card and scanner pair with no entry, Get returns a new AccessControl with id 0
            // and does not add it to mList.
            AccessControl added = AccessControl.Get(stranger, scanner);
            Assert.Equal(new object[] { stranger, scanner, 0 }, new object[] { added.mCard, added.mScanner, added.mId });
            Assert.DoesNotContain(added, AccessControl.mList);
        }

        [Fact]
        public void TextsShownByTheDesktopProgram()
        {
            // Values are minutes of the day: 480:960 becomes 08:00 - 16:00 and 1050:1440 becomes
            // 17:30 - 24:00, while the x:1 and bare 5 entries add no line.
            Assert.Equal("08:00 - 16:00\r\n17:30 - 24:00", TimeZone.Get("480:960,x:1,1050:1440,5"));
            Scanner scanner = new Scanner { mIp = "127.0.0.2" };
            ScannerItem item = new ScannerItem { mScanner = scanner, mReader = 2, mModeKD = ModeKD.Exit, mModeRCP1 = ModeRCP.EntryExit, mDoorExpert = true, mParameters = "t:5,a:1,c:0,o:1,z" };
            // With a single device one RCP line is shown, taken from mModeRCP1.
            Assert.Equal("Port: 2, Typ: Pojedynczy\nKD: Wyjście\nRCP: Wejście / Wyjście", item.GetDevice());
            item.mDevice = Device.Double;
            item.mModeKD = ModeKD.None;
            // Double shows both RCP modes on one line, the unset second mode as its own text, and
            // ModeKD.None drops the KD line.
            Assert.Equal("Port: 2, Typ: Podwójny\nRCP: Wejście / Wyjście, brak", item.GetDevice());
            item.mCamera = new Camera { mIp = "127.0.0.1" };
            // The module text lists the camera's address followed by a line for mDoorExpert.
            Assert.Equal("Kamera: 127.0.0.1\nPortier", item.GetModules());
            Assert.Equal("CZOR: 5\nKD, OD", item.GetParameters());
            // Each mode turned into its text and back again must give the same mode.
            foreach (ModeKD mode in new[] { ModeKD.Entry, ModeKD.Exit, ModeKD.EntryExit, ModeKD.ExitEntry, ModeKD.None })
                Assert.Equal(mode, item.GetModeKD(item.GetModeKD(mode)));
            foreach (ModeRCP mode in new[] { ModeRCP.None, ModeRCP.Entry, ModeRCP.Exit, ModeRCP.ExitBussines, ModeRCP.EntryExit, ModeRCP.OrderControl })
                Assert.Equal(mode, item.GetModeRCP(item.GetModeRCP(mode)));

            // GetState gives a different text when a second argument is passed, and codes it does
            // not know, such as state 13 or authorize 5, give the same fallback text.
            Assert.Equal(new[] { "Otwarcie drzwi", "Wyłamanie drzwi", "nieznany", "Zablokowana przez strefę czasową", "nieznany" },
                new[] { ScannerEvent.GetState(11, 1), ScannerEvent.GetState(11), ScannerEvent.GetState(13), ScannerEvent.GetAuthorize(2), ScannerEvent.GetAuthorize(5) });
            scanner.AddItem(item);
            // Both lists are emptied so that the only known card is the one stored under its
            // 24-bit number.
            Card.mList.Clear();
            Card.mListShort.Clear();
            Card.mList.Add(new Card { mNumber = 0x1A2B3C });
            ScannerEvent evt = new ScannerEvent(scanner);
            evt.Parse("20261211081500,c:1A2B3C,b:34,r:2");
            // The item is Double by now, so bit count 34 reads mModeRCP2, and EntryExit turns the
            // same bit count into an exit.
            item.mModeKD = ModeKD.EntryExit;
            item.mModeRCP2 = ModeRCP.Exit;
            Assert.Equal("Karta - KD: Wyjście, RCP: Wyjście", evt.GetAction());
            item.mModeKD = ModeKD.None;
            item.mModeRCP2 = ModeRCP.None;
            // With neither mode set, only the kind of event is left.
            Assert.Equal("Karta", evt.GetAction());
            ScannerEvent unknown = new ScannerEvent(scanner);
            unknown.Parse("20261211081500,c:1A2B3C,b:34,r:9");
            // Reader 9 has no item, so no mode can be added.
            Assert.Equal("Karta", unknown.GetAction());

            Assert.Equal("", scanner.GetItems());
            // GetReader gives the first reader number not in use: with reader 2 taken it is 1, and
            // with 1 and 2 taken it is 3.
            Assert.Equal(1, scanner.GetReader());
            scanner.mItems.Add(new ScannerItem { mReader = 1, mDescription = "Wejście" });
            Assert.Equal(3, scanner.GetReader());
            Scanner.InitThreads();
            Scanner.SetError(scanner);
            Scanner.SetError(new Scanner { mIp = "127.0.0.3", mDescription = "Hala" });
            // A controller with no description is listed by its address, one with a description by
            // that description.
            Assert.Equal("\n\nBłedy wystąpiły na kontrolerach:\n127.0.0.2\nHala", Scanner.GetErrors());
        }

        [Fact]
        public void NumbersAndImportsAreRead()
        {
            DataStreamItem item = new DataStreamItem("x");
            // Both a dot and a comma are accepted as the decimal separator.
            item.mValues.AddRange(new[] { "1.5", "2,25" });
            float first = 0, second = 0;
            item.Get(ref first, ref second);
            Assert.Equal(new[] { 1.5f, 2.25f }, new[] { first, second });
            Assert.Equal(2.25, item.GetDouble(1));

            ImportEvent.mBase.Add(new ImportEvent { mDateTime = "2026-12-11 08:15", mCardNumber = "1715004", mType = "0" });
            // Entries 1 to 3 line up with date, card number and type, and a different type alone
            // is enough to miss.
            Assert.True(ImportEvent.Exist(new[] { "", "2026-12-11 08:15", "1715004", "0" }));
            Assert.False(ImportEvent.Exist(new[] { "", "2026-12-11 08:15", "1715004", "1" }));
        }
    }
}
