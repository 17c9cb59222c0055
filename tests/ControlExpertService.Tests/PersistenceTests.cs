/*
 * Round-trip tests that save, load, update and delete cards, scanners, cameras, access rows and
 * time zones through their SqlBase subclasses. Each test writes objects, reloads them from the
 * database, compares the loaded copy, and counts rows after Delete, including the AccessControl
 * rows removed together with a card or scanner.
 */
using PelviRel;
using Xunit;
using TimeZone = PelviRel.TimeZone;

namespace ControlExpertService.Tests
{
    // the desktop program's saving and loading of the configuration
    public class PersistenceTests
    {
        [Fact]
        public void CardIsSavedLoadedAndDeletedWithItsAccessRows()
        {
            Base.Open();
            // Inserted directly; because Base.Open resets identities, this employee has Id 1.
            Base.Query("Expert", "INSERT INTO Employees (FirstName, LastName) VALUES ('Jan', 'Kowalski')");
            Employee.Select();
            // The quote in A'1 must survive the trip to the database and back.
            Card card = new Card { mNumber = 0x51A2B3C, mVirtualNumber = "7", mCode = "A'1" };
            card.Insert();
            card.Set(Employee.Get(1));
            card.mUseCount = 5;
            card.Update();

            Card.mList.Clear();
            Card.mListShort.Clear();
            Card.Select();
            Card loaded = Card.Get(card.mId);
            // mNumberShort is expected to be 0x1A2B3C, the low part of 0x51A2B3C, and the name
            // comes from the linked employee.
            Assert.Equal(new object[] { 0x51A2B3CL, 0x1A2B3CL, "7", "A'1", "Jan Kowalski", 5 }, new object[] { loaded.mNumber, loaded.mNumberShort, loaded.mVirtualNumber, loaded.mCode, loaded.EmployeeFullName, loaded.mUseCount });

            // The access row links this card with an unsaved Scanner, so deleting the card has to
            // remove the row through the card.
            new AccessControl { mCard = loaded, mScanner = new Scanner() }.Insert();
            loaded.Delete();
            Assert.Equal("0|0", Base.Query("Expert", "SELECT (SELECT count(*) FROM Cards), (SELECT count(*) FROM AccessControl)"));
            Assert.Empty(Card.mList);
        }

        [Fact]
        public void ScannerIsSavedWithItsItemsAndDeletedWithThemAndItsAccessRows()
        {
            Base.Open();
            Scanner scanner = Base.AddScanner("127.0.0.2", new ScannerItem { mReader = 1, mDescription = "Wejście" }, new ScannerItem { mReader = 2, mDevice = Device.Double, mModeRCP2 = ModeRCP.Exit, mDoorExpert = true });
            scanner.mDescription = "Hala";
            // Only the Description field is written, selected by Scanner.Base.Description.
            scanner.Update(Scanner.Base.Description);
            scanner.mItems[1].mDescription = "Wyjście";
            scanner.mItems[1].Update();

            Scanner.mList.Clear();
            Scanner.Select();
            // Items are loaded after the scanners, and GetItems is expected to join their
            // descriptions with a comma and a space.
            ScannerItem.Select();
            Scanner loaded = Scanner.Get(scanner.mId);
            Assert.Equal("Hala", loaded.Description);
            Assert.Equal("Wejście, Wyjście", loaded.GetItems());
            ScannerItem item = loaded.GetItemByReader(2);
            Assert.Equal(new object[] { Device.Double, ModeRCP.Exit, true }, new object[] { item.mDevice, item.mModeRCP2, item.mDoorExpert });

            new AccessControl { mCard = new Card(), mScanner = loaded }.Insert();
            loaded.Delete();
            Assert.Equal("0|0|0", Base.Query("Expert", "SELECT (SELECT count(*) FROM Scanners), (SELECT count(*) FROM ScannerItems), (SELECT count(*) FROM AccessControl)"));
        }

        [Fact]
        public void CameraKeepsItsPasswordCodedAndUpdatesOneField()
        {
            Base.Open();
            Camera camera = new Camera { mIp = "127.0.0.1", mPort = 8080, mLogin = "admin", mPassword = "tajne", mUrl = "http://127.0.0.1:8080/" };
            camera.Insert();
            camera.mActive = false;
            // Writes only the Active column.
            camera.Update(Camera.Base.Active);
            // The password column holds the Base64 form from Helper.Code, and the bool reads back
            // as the text False.
            Assert.Equal("admin|" + Helper.Code("tajne") + "|False", Base.Query("Expert", "SELECT Login, Password, Active FROM Cameras"));

            Camera.mList.Clear();
            Camera.Select();
            Camera loaded = Camera.Get(camera.mId);
            // Loading decodes the password again, and CreateSource is expected to return the
            // stored URL.
            Assert.Equal(new object[] { "tajne", false, "http://127.0.0.1:8080/" }, new object[] { loaded.mPassword, loaded.mActive, loaded.CreateSource() });
            loaded.Delete();
            Assert.Equal("0", Base.Query("Expert", "SELECT count(*) FROM Cameras"));
        }

        [Fact]
        public void AccessRowIsSavedLoadedAndDeleted()
        {
            Base.Open();
            Card card = Base.AddCard(0x1A2B3C);
            Scanner scanner = Base.AddScanner("127.0.0.2");
            AccessControl access = new AccessControl { mCard = card, mScanner = scanner };
            access.mReaders[0] = "1";
            access.Insert();
            access.mReaders[2] = "S1";
            access.Update(2);

            AccessControl.Select();
            AccessControl loaded = AccessControl.Get(card, scanner);
            Assert.NotSame(access, loaded);
            // There are six reader slots, unset ones are empty, and only Update(2) wrote slot 2.
            Assert.Equal(new[] { "1", "", "S1", "", "", "" }, loaded.mReaders);
            loaded.Delete();
            Assert.Equal("0", Base.Query("Expert", "SELECT count(*) FROM AccessControl"));
        }

        [Fact]
        public void TimeZoneAndReaderWriteOnlyAChangedDay()
        {
            Base.Open();
            TimeZone zone = new TimeZone { mName = "Zmiana", mCode = "S1" };
            zone.Set(1, "480:960");
            zone.Insert();
            // The name is changed directly in the table to show that later writes leave it alone.
            Base.Query("Expert", "UPDATE TimeZones SET Name = 'obca'");
            zone.Set(1, "360:840");
            // True for the changed day 1; false for day 2, which has not changed since Insert.
            Assert.True(zone.UpdateDay(1));
            Assert.False(zone.UpdateDay(2));

            TimeZone.Select();
            // The outside name is kept, so UpdateDay wrote only its day; 360:840 minutes reads as
            // 06:00 - 14:00.
            Assert.Equal(new object[] { "obca", "360:840", "06:00 - 14:00" }, new object[] { TimeZone.mList[0].mName, TimeZone.mList[0].mZone[1], TimeZone.mList[0].mInfo[1] });
            TimeZone.mList[0].Delete();
            Assert.Empty(TimeZone.mList);

            Scanner scanner = Base.AddScanner("127.0.0.2", new ScannerItem { mReader = 1 });
            ScannerItem item = scanner.mItems[0];
            item.SetTimeZone(3, "S1");
            // The first update writes slot 3, which is stored in column TimeZone4; the second
            // finds nothing changed and returns false.
            Assert.True(item.UpdateTimeZone(3));
            Assert.False(item.UpdateTimeZone(3));
            Assert.Equal("0|S1", Base.Query("Expert", "SELECT (SELECT count(*) FROM TimeZones), TimeZone4 FROM ScannerItems"));
        }
    }
}
