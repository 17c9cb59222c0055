/*
 * Loads the Employees table into the shared static mList and finds employees there by id. Select
 * reads each row through SqlBase's single shared reader and stores the loaded values as the base
 * snapshot. Get searches only what the last Select loaded.
 */
using System.Collections.Generic;

namespace PelviRel
{
    public class Employee : SqlBase
    {
        private static string mTable = "Employees";
        private static string[] mFields = new string[] { "FirstName", "LastName" };

        public string mFirstName = "";
        public string mLastName = "";
        public List<Card> mCards = new List<Card>();
        public string FullName { get { return mFirstName + " " + mLastName; } }

        public static List<Employee> mList = new List<Employee>();

        /// <summary>
        /// Both arrays get one slot per entry in mFields, so index 0 is FirstName and index 1 is
        /// LastName.
        /// </summary>
        public Employee()
        {
            mBase = new string[mFields.Length];
            mData = new string[mFields.Length];
        }

        protected override void SetData(int index)
        {
            switch (index)
            {
                case 0: mData[0] = mFirstName; break;
                case 1: mData[1] = mLastName; break;
            }
        }

        public static void Select()
        {
            // If the query fails, the method returns and mList keeps its old contents.
            if (!Select(mTable, mFields))
                return;

            mList.Clear();
            while (Read())
            {
                Employee e = new Employee();
                // Column 0 is the Id that SqlBase.Select puts before the listed fields, so the
                // fields start at column 1.
                e.mId = GetInt(0);
                e.mFirstName = GetString(1);
                e.mLastName = GetString(2);
                e.SetBase(e.SetData());
                mList.Add(e);
            }
            CloseSelect();
        }

        public static Employee Get(int id)
        {
            foreach (Employee e in mList)
                if (e.mId == id)
                    return e;
            return null;
        }
    }
}
