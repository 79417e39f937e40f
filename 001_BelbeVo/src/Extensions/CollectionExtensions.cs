/*
 * Extension methods that run Add, Remove and Clear on any collection synchronously on the WPF
 * application dispatcher, blocking the caller until done, and do nothing when no Application
 * object exists.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using LogLib;

namespace BelbeVo.Extensions;

public static class CollectionExtensions
{
    public static void AddOnUiThread<T>(this ICollection<T> collection, T item)
    {
        Application.Current?.Dispatcher.Invoke((Action<T>)collection.Add, item);
    }

    public static void RemoveOnUiThread<T>(this ICollection<T> collection, T item)
    {
        Application.Current?.Dispatcher.Invoke((Func<T, bool>)collection.Remove, item);
    }

    public static void ClearOnUiThread<T>(this ICollection<T> collection)
    {
        Application.Current?.Dispatcher.Invoke(() => collection.Clear());
    }
}
