/*
 * SQLite row type keeping the last custom image pack id; new instances default to row _id 1.
 */
using SQLite;

namespace QuadaLix
{
    public class ThemeSetting
    {
        [PrimaryKey, Column("_id")] public int Id { get; set; }
        public int LastCustomImagePackId { get; set; }
        public ThemeSetting()
        {
            Id = 1;
            LastCustomImagePackId = 0;
        }
    } // class ThemeSetting
}
