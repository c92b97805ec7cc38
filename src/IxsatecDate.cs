/*
 * Holds a calendar date as three plain integers in a serializable value, with conversions to and
 * from DateTime, two slash-separated text forms and equality that compares the three fields.
 */
using System;

[Serializable]
public struct IxsatecDate
{
    public int day;
    public int month;
    public int year;

    public string GetFormattedDateDDMMYY()
    {
        // Numbers are written without padding or reordering. For example, day 5, month 3 and a
        // four-digit year give "5/3/" followed by the year as stored.
        return $"{day}/{month}/{year}";
    }
    
    public string GetFormattedDateMMDDYY()
    {
        return $"{month}/{day}/{year}";
    }

    public IxsatecDate(int _day, int _month, int _year)
    {
        day = _day;
        month = _month;
        year = _year;
    }

    /// <summary>
    /// This is an instance method that never reads its own fields. Callers such as UserProfile call
    /// it on a default value to build a new date.
    /// </summary>
    public IxsatecDate GetFromDateTime(DateTime dateTime)
    { 
        IxsatecDate newIxsatecDate;

        newIxsatecDate.day = dateTime.Day;
        newIxsatecDate.month = dateTime.Month;
        newIxsatecDate.year = dateTime.Year;
        
        return newIxsatecDate;
    }

    public DateTime TurnToDateTime()
    {
        // DateTime's constructor throws ArgumentOutOfRangeException when a field is outside the
        // calendar, for example any field that is 0.
        return new DateTime(year, month, day);
    }

    /// <summary>
    /// All three fields are 0, so calling TurnToDateTime on this value throws.
    /// </summary>
    public static IxsatecDate zero => new (0, 0, 0);

    public static bool operator ==(IxsatecDate cd1, IxsatecDate cd2)
    {
        if (cd1.day == cd2.day && cd1.month == cd2.month && cd1.year == cd2.year)
        {
            return true;
        }
        
        return false;
    }
    
    public static bool operator !=(IxsatecDate cd1, IxsatecDate cd2)
    {
        if (cd1.day == cd2.day && cd1.month == cd2.month && cd1.year == cd2.year)
        {
            return false;
        }
        
        return true;
    }

    public override bool Equals(object o)
    {
        IxsatecDate chd = (IxsatecDate)o;
            
        if (day == chd.day && month == chd.month && year == chd.year)
        {
            return true;
        }

        return false;
    }

    public override int GetHashCode()
    {
        return 0;
    }
}
