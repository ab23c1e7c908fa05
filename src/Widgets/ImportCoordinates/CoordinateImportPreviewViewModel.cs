/*
 * Turns parsed points and their attributes into grid rows and column definitions for an import
 * preview. The constructor wraps each parsed point in a CoordinateModel and subscribes to its
 * changes. It then flags points that share x,y or x,y,z within 0.01, unticks later exact copies
 * and builds the columns from the rows. Afterwards, ticking a row refreshes the include and
 * exclude counts and unticks rows with the same coordinates.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using DevExpress.Mvvm;
using Welnevel.Ted.Editor.Services;

namespace Welnevel.Ted.Editor.Widgets.ImportCoordinates
{
    /// <summary>
    /// VM kontrolu s náhledem zadaných bodů.
    /// </summary>
    public class CoordinateImportPreviewViewModel : ViewModelBase
    {
        private ObservableCollection<CoordinatePointGridColumnViewModel> _columns;
        /// <summary>
        /// Sloupce náhledového gridu.
        /// </summary>
        public ObservableCollection<CoordinatePointGridColumnViewModel> Columns
        {
            get { return _columns; }
            private set
            {
                _columns = value;

                this.RaisePropertyChanged(() => Columns);
            }
        }

        /// <summary>
        /// Zadané body pro import.
        /// </summary>
        public IReadOnlyList<CoordinateModel> ImportPoints { get; private set; }

        /// <summary>
        /// Celkový počet zadaných bodů + atributů.
        /// </summary>
        public int TotalRecordsCount
        {
            get { return ImportPoints.Count; }
        }

        /// <summary>
        /// Počet vybraných bodů + atributů.
        /// </summary>
        public int RecordsForImportCount
        {
            // Recounted on every read; coordinateModel_PropertyChanged raises the notifications
            // for this and the excluded count, since the list itself never changes.
            get { return ImportPoints.Count(x => x.IncludeToImport); }
        }

        /// <summary>
        /// Počet nevybraných bodů + atributů.
        /// </summary>
        public int RecordsExcludedFromImportCount
        {
            get { return ImportPoints.Count(x => !x.IncludeToImport); }
        }

        /// <summary>
        /// Konstruktor. 
        /// </summary>
        /// <param name="parsingResult">Výsledek parsování zadaných bodů.</param>
        public CoordinateImportPreviewViewModel(PointParsingResult parsingResult)
        {
            if (parsingResult == null)
            {
                throw new ArgumentNullException("parsingResult");
            }

            // The read-only wrapper fixes which rows exist after construction, while each row's
            // flags stay mutable.
            ImportPoints = new ReadOnlyCollection<CoordinateModel>(CreatePointModels(parsingResult));
            // Runs after the handlers are attached, so every IncludeToImport reset it makes
            // already passes through coordinateModel_PropertyChanged.
            MarkDuplicities(ImportPoints);

            // Columns come last because the attribute columns are taken from the keys present in
            // ImportPoints.
            Columns = new ObservableCollection<CoordinatePointGridColumnViewModel>(CreateColumns(ImportPoints));
        }

        private IList<CoordinateModel> CreatePointModels(PointParsingResult parsingResult)
        {
            var retVal = new List<CoordinateModel>(parsingResult.Points.Count);

            foreach (KeyValuePair<ESRI.ArcGIS.Client.Geometry.MapPoint, IDictionary<string, object>> item in parsingResult.Points)
            {
                var model = new CoordinateModel(item.Key, item.Value);
                model.PropertyChanged += coordinateModel_PropertyChanged;

                retVal.Add(model);
            }

            return retVal;
        }

        private IEnumerable<CoordinatePointGridColumnViewModel> CreateColumns(IReadOnlyList<CoordinateModel> importPoints)
        {
            // This model exists only so the expressions below can name properties; none of its
            // values reach a column.
            var fakeModel = new CoordinateModel(new ESRI.ArcGIS.Client.Geometry.MapPoint(0, 0), new Dictionary<string, object>());

            yield return new CoordinatePointGridColumnViewModel(GetPropertyName(() => fakeModel.IncludeToImport), string.Empty, true);
            // The X column binds to PointReverseCoordinates.X, which CoordinateModel sets to the
            // negated source Y: a point at (100, 200) shows X = -200 and Y = -100, while Z comes
            // straight from Point.
            yield return new CoordinatePointGridColumnViewModel($"{GetPropertyName(() => fakeModel.PointReverseCoordinates)}.{GetPropertyName(() => fakeModel.PointReverseCoordinates.X)}", "X", false);
            yield return new CoordinatePointGridColumnViewModel($"{GetPropertyName(() => fakeModel.PointReverseCoordinates)}.{GetPropertyName(() => fakeModel.PointReverseCoordinates.Y)}", "Y", false);
            yield return new CoordinatePointGridColumnViewModel($"{GetPropertyName(() => fakeModel.Point)}.{GetPropertyName(() => fakeModel.Point.Z)}", "Z", false);

            // Distinct keeps first-seen order, so attribute columns follow the order in which rows
            // first introduce each key.
            IEnumerable<string> attributesFieldNames = importPoints.SelectMany(x => x.Attributes.Keys).Distinct();
            var attributesFieldName = GetPropertyName(() => fakeModel.Attributes);
            foreach (string fieldName in attributesFieldNames)
            {
                // Builds an indexer path such as Attributes[Depth]; unlike the coordinate columns,
                // attribute columns are editable.
                yield return new CoordinatePointGridColumnViewModel($"{attributesFieldName}[{fieldName}]", fieldName, true);
            }
        }

        #region Other methods
        private void coordinateModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var model = (CoordinateModel) sender;
            if (e.PropertyName == GetPropertyName(() => model.IncludeToImport))
            {
                this.RaisePropertiesChanged(() => RecordsForImportCount, () => RecordsExcludedFromImportCount);
                // A tick only unticks peers when the row is already flagged as an exact duplicate.
                // Those resets re-enter this handler with false, so they refresh the counts
                // without cascading further.
                if (model.IncludeToImport && model.HasDuplicity) { ExcludeDuplicitiesFromImport(model, ImportPoints); }
            }
        }

        private void ExcludeDuplicitiesFromImport(CoordinateModel referencePoint, IReadOnlyList<CoordinateModel> importPoints)
        {
            // Matches on all three axes within 0.01 and skips the reference row itself by
            // reference comparison.
            foreach (var otherPoint in importPoints.Where(x => x.HasSameCoordinates(referencePoint) && (x != referencePoint)))
            {
                otherPoint.IncludeToImport = false;
            }
        }

        /// <summary>
        /// Sorted (1,1,5), (1,1,5), (1,1,7), (2,2,0): the first three get HasXYDuplicity, and the
        /// first two also get HasDuplicity with the second unticked. (2,2,0) ends the run and
        /// becomes index 3, where the loop stops because no point follows it.
        /// </summary>
        private void MarkDuplicities(IReadOnlyList<CoordinateModel> importPoints)
        {
            // Seřadím body podle pozice. Souřadnice x, y, z tvoři klíč a řadím podle x, pak podle y, pak podle z
            var sortedImportPoints = importPoints.OrderBy(x => x.Point.X).ThenBy(x => x.Point.Y).ThenBy(x => x.Point.Z).ToList();

            // Procházím seznam a vyhledávám duplicity
            var currentPointIndex = 0;
            while (currentPointIndex < sortedImportPoints.Count - 1)
            {
                var i = currentPointIndex + 1;
                CoordinateModel referencePoint = sortedImportPoints[currentPointIndex];
                var foundPoint = true;

                while ((i < sortedImportPoints.Count) && foundPoint)
                {
                    // i is advanced here, so after the inner loop i - 1 is the point that broke
                    // the x,y run, or the last point.
                    CoordinateModel otherPoint = sortedImportPoints[i++];

                    if (referencePoint.HasSameXYCoordinates(otherPoint))
                    {
                        referencePoint.HasXYDuplicity = otherPoint.HasXYDuplicity = true;

                        // Every earlier point of the group is compared, so an exact pair is
                        // found even when neither of its points is the group's first.
                        for (var j = currentPointIndex; j < i - 1; j++)
                        {
                            CoordinateModel earlierPoint = sortedImportPoints[j];
                            if (earlierPoint.HasSameCoordinates(otherPoint))
                            {
                                earlierPoint.HasDuplicity = otherPoint.HasDuplicity = true;
                                // Only the later point of an exact pair in sort order is unticked,
                                // so the earliest copy in each run stays selected.
                                otherPoint.IncludeToImport = false;
                            }
                        }
                    }
                    else
                    {
                        foundPoint = false;
                    }
                }

                // Jumping to the point that ended the run means each point starts at most one scan
                // as reference.
                currentPointIndex = i - 1;
            }
        }
        #endregion Other methods
    }
}
