/*
 * Pairs a song's basic data with the date it was added, as one serializable value.
 */
using System;

[Serializable]
public struct PlaylistEntry
{
   public SongBasicData songBasicData;
   public IxsatecDate addDate;

   public PlaylistEntry(SongBasicData data, IxsatecDate date)
   {
      songBasicData = data;
      addDate = date;
   }
}
