/*
 * A sample data model with a fixed row capacity. It merges rows from other models of the same
 * device and kind, trims the front of its table once it exceeds that capacity, and raises
 * DataAdded with the keys it took in. GetCustomData selects rows by time of day, reading each key
 * as a Windows file time.
 */
using System;
using Galdetor.Data;
using System.Collections.Generic;

namespace Galdetor.Model
{
    public delegate void DataAddedEventHandler(object sender, long[] addedTableKeys);

    public class SampleModel : DataModel
    {
        private int dataCapacity;


        public event DataAddedEventHandler DataAdded;

        public override int DataCapacity
        {
            get { return dataCapacity; }
        }

        public SampleModel(DeviceIdentifier deviceIdentifier, int dataCapacity)
            : base(ModelIdentifier.SAMPLE, deviceIdentifier)
        {
            this.dataCapacity = dataCapacity;
        }

        /// <summary>
        /// Keys already present keep their stored values, and the incoming values for them are
        /// ignored. A model of another kind is skipped without error and without raising DataAdded;
        /// otherwise the event fires even when nothing new was added.
        /// </summary>
        public void AddSampleData(DataModel otherModel)
        {
            if (!DeviceIdentifier.Equals(otherModel.DeviceIdentifier))
            {
                throw new ArgumentException(String.Format("Invalid DeviceIdentifier: {0}, expected: {1}.",
                                                           otherModel.DeviceIdentifier.ToString(),
                                                           DeviceIdentifier.ToString()));
            }

            if (ModelIdentifier.Equals(otherModel.ModelIdentifier))
            {
                List<long> addedKeys = new List<long>();
                foreach (KeyValuePair<long, byte[]> keyValuePair in otherModel.TableRows)
                {
                    if (!tableRows.ContainsKey(keyValuePair.Key))
                    {
                        tableRows.Add(keyValuePair.Key, keyValuePair.Value);
                        addedKeys.Add(keyValuePair.Key);
                    }
                }

                // Removes entries from index 0 until the count equals the capacity: with capacity
                // 100, 95 rows and 10 new keys, 5 rows are removed.
                if (tableRows.Count > dataCapacity)
                {
                    int tobeRemoved = tableRows.Count - dataCapacity;
                    for (int i = 0; i < tobeRemoved; i++)
                    {
                        tableRows.RemoveAt(0);
                    }
                }

                if (DataAdded != null)
                {
                    DataAdded(this, addedKeys.ToArray());
                }
            }
        }

        /// <summary>
        /// Builds a new SampleModel with the same device and capacity, using inclusive bounds.
        /// Reversed bounds are swapped, not wrapped past midnight, so 22:00 to 02:00 selects 02:00
        /// to 22:00.
        /// </summary>
        public DataModel GetCustomData(TimeSpan startTimeOfDay, TimeSpan endTimeOfDay)
        {
            DataModel customDataModel = new SampleModel(DeviceIdentifier, dataCapacity);

            //if start time is greater than end time revert start and end
            if (startTimeOfDay > endTimeOfDay)
            {
                TimeSpan temp = startTimeOfDay;
                startTimeOfDay = endTimeOfDay;
                endTimeOfDay = temp;
            }

            foreach (KeyValuePair<long, byte[]> pair in tableRows)
            {
                // FromFileTime converts to local time, so the comparison uses local time of day,
                // and rows from any date can match.
                TimeSpan time = DateTime.FromFileTime(pair.Key).TimeOfDay;
                if (time >= startTimeOfDay && time <= endTimeOfDay)
                {
                    customDataModel.AddData(pair.Key, pair.Value);
                }
            }

            return customDataModel;
        }
    }
}
