using System;
using System.IO;

/// <summary>
/// Класс аргументов события с данными фигуры.
/// </summary>
internal sealed class ShapeDataEventArgs : EventArgs
{
    /// <summary>
    /// Имя фигуры для обновления.
    /// </summary>
    private string _shapeForUpdate;

    /// <summary>
    /// Подпись фигуры для обновления.
    /// </summary>
    private string _styleClassForUpdate;

    /// <summary>
    /// Поток нового отрисованного изображения для обновления
    /// </summary>
    private Stream _streamForUpdate;

    /// <summary>
    /// Конструктор класса.
    /// </summary>
    /// <param name="shapeForUpdate">Наименование фигуры, которая обновляется.</param>
    public ShapeDataEventArgs(string shapeForUpdate) 
    {
        // Only the name is set at construction. Label and image stream stay null until SetLabel or
        // SetData is called.
        SetShapeForUpdate(shapeForUpdate);
        
    }

    /// <summary>
    /// Наименование фигуры, которая обновляется.
    /// </summary>
    /// <returns>Наименование фигуры.</returns>
    public string GetName()
    {
        return _shapeForUpdate;
    }

    /// <summary>
    /// Наименование фигуры, которая обновляется.
    /// </summary>
    /// <param name="value">Новое значение свойства.</param>
    private void SetShapeForUpdate(string value)
    {
        _shapeForUpdate = value;
    }

    /// <summary>
    /// Подпись фигуры, которая обновляется.
    /// </summary>
    /// <returns>Подпись фигуры.</returns>
    public string GetLabel()
    {
        // This returns null unless SetLabel was called, because the constructor does not set a
        // label.
        return _styleClassForUpdate;
    }

    /// <summary>
    /// Подпись фигуры, которая обновляется.
    /// </summary>
    /// <param name="value">Новое значение свойства.</param>
    public void SetLabel(string value)
    {
        _styleClassForUpdate = value;
    }

    /// <summary>
    /// Поток нового отрисованного изображения для обновления
    /// </summary>
    public Stream GetData()
    {
        return _streamForUpdate;
    }

    /// <summary>
    /// Поток нового отрисованного изображения для обновления
    /// </summary>
    /// <param name="value">Новое значение свойства.</param>
    public void SetData(Stream value)
    {
        // The stream is stored as given. This class never reads, copies or disposes it, so its
        // lifetime belongs to the caller.
        _streamForUpdate = value;
    }
}
