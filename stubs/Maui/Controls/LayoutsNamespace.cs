// Stand-in for MAUI Core (Microsoft.Maui.Layouts): two app files import this namespace, so it has to exist.
namespace Microsoft.Maui.Layouts;

public enum FlexDirection { Row, RowReverse, Column, ColumnReverse }
