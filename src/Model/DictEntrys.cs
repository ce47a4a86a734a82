/*
 * Four subclasses of DictEntry that add no members, so they differ only by type; each has a
 * parameterless constructor and one that builds from an existing DictEntry through the base
 * constructor with false.
 */
namespace TorlaDex.Model
{
    public class DictEntryLen1 : DictEntry
    {
        public DictEntryLen1()
        {
        }
        public DictEntryLen1(DictEntry d) : base(d, false)
        {
        }
    }
    public class DictEntryLen2 : DictEntry
    {
        public DictEntryLen2()
        {
        }
        public DictEntryLen2(DictEntry d) : base(d, false)
        {
        }
    }
    public class DictEntryLen3 : DictEntry
    {
        public DictEntryLen3()
        {
        }
        public DictEntryLen3(DictEntry d) : base(d, false)
        {
        }
    }
    public class DictEntryLen4Plus : DictEntry
    {
        public DictEntryLen4Plus()
        {
        }
        public DictEntryLen4Plus(DictEntry d) : base(d, false)
        {
        }
    }
}
