/*
 * Collects straight line segments from polylines in the active model's graphics by reflection, and
 * forwards enum-named UI commands to the design context. ReadAllSegments scans each public
 * property of the graphics object typed IList<>, keeps items whose ToString is "polyline" in any
 * letter case, and takes each one's BoundingBox Y size as thickness. It then turns every segment
 * with exactly two Vector3 fields into a LineSegment. Items lacking any of these members are
 * skipped rather than raising an error.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TeltaLix.Simio;
using TeltaLix.Types;
using SimioAPI.Extensions;
using SimioTypes;
using Vector3 = SimioTypes.Vector3;

namespace TeltaLix.Extensions
{
    public static class IDesignContextExtensions
    {
        public static List<LineSegment> ReadAllSegments(this IDesignContext designContext)
        {
            List<LineSegment> lineSegments = new List<LineSegment>();
            
            // Only properties whose declared type is exactly the generic IList<T> match; a
            // property typed List<T> or another collection interface is not scanned.
            IEnumerable<PropertyInfo> lists = designContext.ActiveModelGraphics.GetType().GetProperties().Where(
                x => x.PropertyType.IsGenericType &&
                     x.PropertyType.GetGenericTypeDefinition() == typeof(IList<>));

            foreach (PropertyInfo propertyInfo in lists)
            {
                IList collection = propertyInfo.GetValue(designContext.ActiveModelGraphics) as IList;
                // Null values, values that are not a non-generic IList, and empty lists are
                // skipped.
                if (collection == null || collection.Count <= 0) continue;

                foreach (var modelEntity in collection)
                {
                    if (!string.Equals(modelEntity.ToString(), "polyline", StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    var pathType = modelEntity.GetType();

                    PropertyInfo boundingBoxProperty = pathType.GetProperty("BoundingBox");
                    if (boundingBoxProperty == null) continue;

                    AxisAlignedBox boundingBox = boundingBoxProperty.GetValue(modelEntity) as AxisAlignedBox;
                    if (boundingBox == null) continue;

                    // Thickness is the box's extent on the Y axis and is shared by every segment
                    // of this polyline.
                    double thickness = boundingBox.Size.y;

                    PropertyInfo segmentsProperty = pathType.GetProperty("Segments");

                    if (segmentsProperty?.GetValue(modelEntity) is IEnumerable segments)
                    {
                        foreach (var segment in segments)
                        {
                            List<FieldInfo> pointFields = segment
                                .GetType()
                                .GetFields()
                                .Where(x => x.FieldType == typeof(Vector3))
                                .ToList();

                            // Segments with more or fewer than two Vector3 fields are dropped; the
                            // two fields become start and end in the order GetFields returns them.
                            if (pointFields.Count != 2) continue;

                            Vector3 start = (Vector3) pointFields[0].GetValue(segment);
                            Vector3 end = (Vector3) pointFields[1].GetValue(segment);

                            lineSegments.Add(new LineSegment(
                                new Types.Vector3(start),
                                new Types.Vector3(end),
                                thickness
                            ));
                        }
                    }
                }
            }

            return lineSegments;
        }


        public static void ExecuteUICommand(this IDesignContext designContext, SimioCommand command)
        {
            // The enum member's name is sent as the command string, with a null value.
            designContext.ExecuteUICommand(command.ToString(), null);
        }

        public static void ExecuteUICommand(this IDesignContext designContext, SimioCommand command, object commandValue)
        {
            designContext.ExecuteUICommand(command.ToString(), commandValue);
        }
    }
}
