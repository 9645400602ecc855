using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace RenreNor.Express
{
    public static class DataGridUtils
    {
        /// <summary>
        /// Gets the cell of the given <see cref="DataGrid"/> at the given intersection.
        /// </summary>
        /// <param name="dataGrid">The datagrid to grab the elements from.</param>
        /// <param name="row">The row.</param>
        /// <param name="column">The column.</param>
        /// <returns>the <see cref="DataGridCell"/>.</returns>
        public static DataGridCell GetCell(DataGrid dataGrid, int row, int column)
        {
            // Index and column must be in range; an out-of-range row index throws from
            // dataGrid.Items.
            DataGridRow rowContainer = GetRow(dataGrid, row);

            if (rowContainer != null)
            {
                // The presenter is assumed to exist once the row container does; if it is not yet
                // found, the next line fails.
                DataGridCellsPresenter presenter = WPFUtils.GetVisualChild<DataGridCellsPresenter>(rowContainer);
                DataGridCell cell = (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(column);
                // Virtualised columns have no container until scrolled into view, so the lookup is
                // retried once after scrolling.
                if (cell == null)
                {
                    dataGrid.ScrollIntoView(rowContainer.Item, dataGrid.Columns[column]);
                    cell = (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(column);
                }
                return cell;
            }
            return null;
        }

        /// <summary>
        /// Gets the row with the specified index from the given DataGrid.
        /// </summary>
        /// <param name="dataGrid">The data grid to grab the DataGridRow from.</param>
        /// <param name="index">The index of the row.</param>
        /// <returns>the <see cref="DataGridRow"/>.</returns>
        public static DataGridRow GetRow(DataGrid dataGrid, int index)
        {
            // Virtualised rows have no container off screen, so the row is scrolled into view and
            // the lookup retried once. This may still return null if layout has not yet run.
            DataGridRow row = (DataGridRow)dataGrid.ItemContainerGenerator.ContainerFromIndex(index);
            if (row == null)
            {
                dataGrid.ScrollIntoView(dataGrid.Items[index]);
                row = (DataGridRow)dataGrid.ItemContainerGenerator.ContainerFromIndex(index);
            }
            return row;
        }
    }
}
