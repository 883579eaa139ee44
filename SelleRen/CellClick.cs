/*
 * Holds a cell-click handler, either synchronous or task-returning; each constructor sets only one
 * delegate, leaving the other null and IsEnabled false.
 */
using System;
using System.Threading.Tasks;

namespace SelleRen;

public class CellClick
{
    public Action<CellClickArgs> Action;
    
    
    public Func<CellClickArgs,Task> ActionAsync;
    
    
    public bool IsEnabled;
    
    public CellClick(Action<CellClickArgs> func)
    {
        Action = func;
    }

    public CellClick(Func<CellClickArgs, Task> task)
    {
        ActionAsync = task;
    }
}
