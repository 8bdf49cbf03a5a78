using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Lantevex.QuataTor.Common.Localization;
using Lantevex.QuataTor.Common.Model.ShapeLibrary;
using Lantevex.QuataTor.UI.Resources;
using Lantevex.QuataTor.UI.ShapeLibraryTaskPane.Controls;

/// <summary>
/// Класс контекстного меню фигуры.
/// </summary>
internal sealed class ShapeContextMenu : IDisposable
{
    /// <summary>
    /// Контекстное меню.
    /// </summary>
    private ContextMenuStrip _contextMenu = new ContextMenuStrip();

    /// <summary>
    /// Выбранная фигура.
    /// </summary>
    private TrialShapeControl _selectedItem;

    /// <summary>
    /// Элемент управления, на котором отображается меню.
    /// </summary>
    private BusyIndicator _compositionControl;

    #region ".ctor"

    /// <summary>
    /// Конструктор класса.
    /// </summary>
    /// <exception cref="System.ArgumentNullException"><paramref name="compositionControl"/> равно null.</exception>
    /// <param name="compositionControl">Элемент управления для отображения меню.</param>
    public ShapeContextMenu(BusyIndicator compositionControl)
    {
        // The control is required because ShowAt positions the menu relative to it.
        if (compositionControl == null)
        {
            throw new ArgumentNullException("compositionControl");
        }

        _compositionControl = compositionControl;

        // Layout is suspended while items are created and added, and resumed at the end of the
        // constructor. This avoids relayout on every AddRange entry.
        _contextMenu.SuspendLayout();

        //
        // Контроллы
        //
        // menuItemAdd
        this._menuItemAdd = new ToolStripMenuItem(Strings.AddShapeMenu);
        // Most items start disabled. ShowAt recomputes every flag before each display, so these
        // initial values only matter before the first ShowAt.
        this._menuItemAdd.Enabled = false;
        this._menuItemAdd.ToolTipText = Strings.AddShapeMenuTooltip;
        this._menuItemAdd.Image = Resources.IconAddSmall;

        this._menuItemAddShapes = new ToolStripMenuItem(Strings.AddShapesMenu);
        this._menuItemAddShapes.Enabled = false;
        this._menuItemAddShapes.ToolTipText = Strings.AddShapesMenuTooltip;

        //menuItemUpdateShape
        this._menuItemUpdateShape = new ToolStripMenuItem(Strings.UpdateShapeMenuItem);
        this._menuItemUpdateShape.Enabled = false;
        this._menuItemUpdateShape.ToolTipText = Strings.UpdateShapeMenuItemTooltip;

        this._toolStripSeparatorDesigner = new ToolStripSeparator();

        //menuItemAddToSlide
        this._menuItemAddToSlide = new ToolStripMenuItem(Strings.AddShapeToSlideMenuItem);
        this._menuItemAddToSlide.ToolTipText = Strings.AddShapeToSlideMenuItemTooltip;

        this._toolStripSeparatorEdit = new ToolStripSeparator();

        //menuItemCut
        this._menuItemCut = new ToolStripMenuItem(Strings.CutShapeMenu);
        this._menuItemCut.Enabled = false;
        this._menuItemCut.ToolTipText = Strings.CutShapeMenuTooltip;
        //menuItemCopy
        this._menuItemCopy = new ToolStripMenuItem(Strings.CopyShapeMenu);
        this._menuItemCopy.Enabled = false;
        this._menuItemCopy.ToolTipText = Strings.CopyShapeMenuTooltip;
        //menuItemPaste
        this._menuItemPaste = new ToolStripMenuItem(Strings.PasteShapeMenu);
        this._menuItemPaste.Enabled = false;
        // Paste starts hidden as well as disabled. ShowAt controls its visibility per shape.
        this._menuItemPaste.Visible = false;
        this._menuItemPaste.ToolTipText = Strings.PasteShapeMenuTooltip;

        this._toolStripSeparatorParameters = new ToolStripSeparator();

        //menuItemRenameShape
        this._menuItemRenameShape = new ToolStripMenuItem(Strings.RenameShapeMenuItem);
        this._menuItemRenameShape.Enabled = false;
        this._menuItemRenameShape.ToolTipText = Strings.RenameShapeMenuItemToolTip;
        //menuItemRemove
        this._menuItemRemove = new ToolStripMenuItem(Strings.RemoveShapeMenuItem);
        this._menuItemRemove.Enabled = false;
        this._menuItemRemove.ToolTipText = Strings.RemoveShapeMenuItemTooltip;
        this._menuItemRemove.Image = Resources.IconDelete16;

        this._toolStripSeparatorSettings = new ToolStripSeparator();
        //menuItemSettings
        this._menuItemSettings = new ToolStripMenuItem(Strings.ShapeSettingsMenuItem);
        this._menuItemSettings.ToolTipText = Strings.ShapeSettingsMenuItemTooltip;
        // 
        // contextMenuShapeComposition
        // 
        _contextMenu.Items.AddRange(new ToolStripItem[]
                                        {
                                            _menuItemAdd,
                                            _menuItemAddShapes,
                                            _menuItemUpdateShape,
                                            _toolStripSeparatorDesigner,
                                            _menuItemAddToSlide,
                                            _toolStripSeparatorEdit,
                                            _menuItemCut,
                                            _menuItemCopy,
                                            _menuItemPaste,
                                            _toolStripSeparatorParameters,
                                            _menuItemRenameShape,
                                            _menuItemRemove,
                                            _toolStripSeparatorSettings,
                                            _menuItemSettings
                                        });

        _contextMenu.ItemClicked += (sender, e) =>
                                    {
                                        // The menu is closed before the listener is raised. A
                                        // handler that opens a dialog or shows the menu again will
                                        // then not compete with the open strip.
                                        _contextMenu.Close();
                                        // The items are matched by reference. A new item added to
                                        // the strip must also get a branch here, otherwise its
                                        // clicks are silently ignored.
                                        if (e.ClickedItem == _menuItemAdd)
                                        {
                                            RaiseAddShapeClicked();
                                        }
                                        else if (e.ClickedItem == _menuItemAddShapes)
                                        {
                                            RaiseAddShapesClicked();
                                        }
                                        else if (e.ClickedItem == _menuItemUpdateShape)
                                        {
                                            RaiseUpdateShapeClicked();
                                        }
                                        else if (e.ClickedItem == _menuItemAddToSlide)
                                        {
                                            RaiseAddToSlideClicked();
                                        }
                                        else if (e.ClickedItem == _menuItemCut)
                                        {
                                            RaiseCutShapeClicked();
                                        }
                                        else if (e.ClickedItem == _menuItemCopy)
                                        {
                                            RaiseCopyShapeClicked();
                                        }
                                        else if (e.ClickedItem == _menuItemPaste)
                                        {
                                            RaisePasteShapeClicked();
                                        }
                                        else if (e.ClickedItem == _menuItemRenameShape)
                                        {
                                            RaiseRenameShapeClicked();
                                        }
                                        else if (e.ClickedItem == _menuItemRemove)
                                        {
                                            RaiseRemoveShapeClicked();
                                        }
                                        else if (e.ClickedItem == _menuItemSettings)
                                        {
                                            RaiseShapeSettingsClicked();
                                        }
                                    };
        _contextMenu.ResumeLayout();
    }

    #endregion".ctor"

    #region "Event Accsessor"

    #region "private ToolStripMenuItem _menuItemAdd"

    /// <summary>
    /// Пункт меню 'Добавить фигуру'
    /// </summary>
    private readonly ToolStripMenuItem _menuItemAdd;

    /// <summary>
    /// Пункт меню 'Добавить фигуры'.
    /// </summary>
    private ToolStripMenuItem _menuItemAddShapes;

    #endregion"private ToolStripMenuItem _menuItemAdd"

    #region "private CancelEventHandler Add"

    /// <summary>
    /// Событие добавления элемента
    /// </summary>
    private event CancelEventHandler Add;

    /// <summary>
    /// Событие добавления элемента
    /// </summary>
    /// <param name="value">Обработчик события</param>
    public void SubscribeAddShapeCancelling(CancelEventHandler value)
    {
        Add += value;
    }

    /// <summary>
    /// Событие добавления элемента
    /// </summary>
    /// <param name="value">Обработчик события</param>
    public void UnsubscribeAddShapeCancelling(CancelEventHandler value)
    {
        Add -= value;
    }

    #endregion

    #region "private ToolStripMenuItem _menuItemUpdateShape"


    /// <summary>
    /// Пункт меню 'Обновить фигуру'.
    /// </summary>
    private readonly ToolStripMenuItem _menuItemUpdateShape;

    #endregion"private ToolStripMenuItem _menuItemUpdateShape"

    #region "private CancelEventHandler AddShapes"

    /// <summary>
    /// Событие добавления элемента
    /// </summary>
    private event CancelEventHandler AddShapes;

    /// <summary>
    /// Событие добавления элемента
    /// </summary>
    /// <param name="value">Обработчик события</param>
    public void SubscribeAddShapesCancelling(CancelEventHandler value)
    {
        AddShapes += value;
    }

    /// <summary>
    /// Событие добавления элемента
    /// </summary>
    /// <param name="value">Обработчик события</param>
    public void UnsubscribeAddShapesCancelling(CancelEventHandler value)
    {
        AddShapes -= value;
    }

    #endregion

    #region "private ToolStripMenuItem _menuItemAddToSlide"


    /// <summary>
    /// Пункт меню 'Вывести на слайд'.
    /// </summary>
    private readonly ToolStripMenuItem _menuItemAddToSlide;

    #endregion"private ToolStripMenuItem _menuItemAddToSlide"

    #region "private CancelEventHandler UpdateShape"

    /// <summary>
    /// Событие обновления элемента
    /// </summary>
    private event CancelEventHandler UpdateShape;

    /// <summary>
    /// Событие обновления элемента
    /// </summary>
    /// <param name="value">Обработчик события</param>
    public void SubscribeUpdateShapeCancelling(CancelEventHandler value)
    {
        UpdateShape += value;
    }

    /// <summary>
    /// Событие обновления элемента
    /// </summary>
    /// <param name="value">Обработчик события</param>
    public void UnsubscribeUpdateShapeCancelling(CancelEventHandler value)
    {
        UpdateShape -= value;
    }

    #endregion

    #region "private ToolStripMenuItem _menuItemCopy"

    /// <summary>
    /// Пункт меню 'Копировать фигуру'.
    /// </summary>
    private readonly ToolStripMenuItem _menuItemCopy;

    #endregion"private ToolStripMenuItem _menuItemCopy"

    #region "private CancelEventHandler AddToSlide"

    /// <summary>
    /// Событие добавления элемента
    /// </summary>
    private event CancelEventHandler AddToSlide;

    /// <summary>
    /// Событие добавления элемента
    /// </summary>
    /// <param name="value">Обработчик события</param>
    public void SubscribeAddToSlideCancelling(CancelEventHandler value)
    {
        AddToSlide += value;
    }

    /// <summary>
    /// Событие добавления элемента
    /// </summary>
    /// <param name="value">Обработчик события</param>
    public void UnsubscribeAddToSlideCancelling(CancelEventHandler value)
    {
        AddToSlide -= value;
    }

    #endregion

    #region "private ToolStripMenuItem _menuItemCut"

    /// <summary>
    /// Пункт меню 'Вырезать фигуру'.
    /// </summary>
    private readonly ToolStripMenuItem _menuItemCut;

    #endregion"private ToolStripMenuItem _menuItemCut"

    #region "private CancelEventHandler Copy"

    /// <summary>
    /// Событие копирования элемента
    /// </summary>
    private event CancelEventHandler Copy;

    /// <summary>
    /// Событие копирования элемента
    /// </summary>
    /// <param name="value">Обработчик события</param>
    public void SubscribeCopyShapeCancelling(CancelEventHandler value)
    {
        Copy += value;
    }

    /// <summary>
    /// Событие копирования элемента
    /// </summary>
    /// <param name="value">Обработчик события</param>
    public void UnsubscribeCopyShapeCancelling(CancelEventHandler value)
    {
        Copy -= value;
    }

    #endregion

    #region "private ToolStripMenuItem _menuItemPaste"

    /// <summary>
    /// Пункт меню 'Вставить фигуру'.
    /// </summary>
    private readonly ToolStripMenuItem _menuItemPaste;

    #endregion"private ToolStripMenuItem _menuItemPaste"

    #region "private CancelEventHandler Cut"

    /// <summary>
    /// Событие вырезания элемента
    /// </summary>
    private event CancelEventHandler Cut;

    /// <summary>
    /// Событие вырезания элемента
    /// </summary>
    /// <param name="value">Обработчик события</param>
    public void SubscribeCutShapeCancelling(CancelEventHandler value)
    {
        Cut += value;
    }

    /// <summary>
    /// Событие вырезания элемента
    /// </summary>
    /// <param name="value">Обработчик события</param>
    public void UnsubscribeCutShapeCancelling(CancelEventHandler value)
    {
        Cut -= value;
    }

    #endregion

    #region "private ToolStripMenuItem _menuItemRenameShape"

    /// <summary>
    /// Пункт меню 'Переименовать фигуру'.
    /// </summary>
    private readonly ToolStripMenuItem _menuItemRenameShape;

    #endregion"private ToolStripMenuItem _menuItemRenameShape"

    #region "private CancelEventHandler Paste"

    /// <summary>
    /// Событие вставки элемента
    /// </summary>
    private event CancelEventHandler Paste;

    /// <summary>
    /// Событие вставки элемента
    /// </summary>
    /// <param name="value">Обработчик события</param>
    public void SubscribePasteShapeCancelling(CancelEventHandler value)
    {
        Paste += value;
    }

    /// <summary>
    /// Событие вставки элемента
    /// </summary>
    /// <param name="value">Обработчик события</param>
    public void UnsubscribePasteShapeCancelling(CancelEventHandler value)
    {
        Paste -= value;
    }

    #endregion

    #region "private CancelEventHandler PasteTarget"

    /// <summary>
    /// Событие проверки возможности вставки в выбранное место
    /// </summary>
    private event CancelEventHandler PasteTarget;

    /// <summary>
    /// Событие проверки возможности вставки в выбранное место
    /// </summary>
    /// <param name="value">Обработчик события</param>
    public void SubscribePasteTargetCancelling(CancelEventHandler value)
    {
        PasteTarget += value;
    }

    /// <summary>
    /// Событие проверки возможности вставки в выбранное место
    /// </summary>
    /// <param name="value">Обработчик события</param>
    public void UnsubscribePasteTargetCancelling(CancelEventHandler value)
    {
        PasteTarget -= value;
    }

    #endregion

    #region "private ToolStripMenuItem _menuItemRemove"

    /// <summary>
    /// Пункт меню 'Удалить фигуру'.
    /// </summary>
    private readonly ToolStripMenuItem _menuItemRemove;
    /// <summary>
    /// Разделитель.
    /// </summary>
    private readonly ToolStripSeparator _toolStripSeparatorDesigner;

    #endregion

    #region "private ToolStripMenuItem _menuItemSettings"

    /// <summary>
    /// Пункт меню 'Параметры'.
    /// </summary>
    private readonly ToolStripMenuItem _menuItemSettings;
    /// <summary>
    /// Разделитель.
    /// </summary>
    private readonly ToolStripSeparator _toolStripSeparatorEdit;
    /// <summary>
    /// Разделитель.
    /// </summary>
    private readonly ToolStripSeparator _toolStripSeparatorParameters;
    /// <summary>
    /// Разделитель.
    /// </summary>
    private readonly ToolStripSeparator _toolStripSeparatorSettings;

    #endregion

    #region "private EventHandler CompositionAdd"

    /// <summary>
    /// Событие добавления элемента
    /// </summary>
    private event EventHandler CompositionAdd;

    /// <summary>
    /// Событие добавления элемента
    /// </summary>
    /// <param name="value">Обработчик события</param>
    public void SubscribeAddShapeClicked(EventHandler value)
    {
        CompositionAdd += value;
    }

    /// <summary>
    /// Событие добавления элемента
    /// </summary>
    /// <param name="value">Обработчик события</param>
    public void UnsubscribeAddShapeClicked(EventHandler value)
    {
        CompositionAdd -= value;
    }

    #endregion

    #region "private EventHandler CompositionAddShapes"

    /// <summary>
    /// Событие добавления элемента
    /// </summary>
    private event EventHandler CompositionAddShapes;

    /// <summary>
    /// Событие добавления элемента
    /// </summary>
    /// <param name="value">Обработчик события</param>
    public void SubscribeAddShapesClicked(EventHandler value)
    {
        CompositionAddShapes += value;
    }

    /// <summary>
    /// Событие добавления элемента
    /// </summary>
    /// <param name="value">Обработчик события</param>
    public void UnsubscribeAddShapesClicked(EventHandler value)
    {
        CompositionAddShapes -= value;
    }

    #endregion

    #region "private EventHandler CompositionUpdateShape"

    /// <summary>
    /// Событие обновления элемента
    /// </summary>
    private event EventHandler CompositionUpdateShape;

    /// <summary>
    /// Событие обновления элемента
    /// </summary>
    /// <param name="value">Обработчик события</param>
    public void SubscribeUpdateShapeClicked(EventHandler value)
    {
        CompositionUpdateShape += value;
    }

    /// <summary>
    /// Событие обновления элемента
    /// </summary>
    /// <param name="value">Обработчик события</param>
    public void UnsubscribeUpdateShapeClicked(EventHandler value)
    {
        CompositionUpdateShape -= value;
    }

    #endregion

    #region "private EventHandler CompositionAddToSlide"

    /// <summary>
    /// Событие вывода фигуры на слайд.
    /// </summary>
    private event EventHandler CompositionAddToSlide;

    /// <summary>
    /// Событие вывода фигуры на слайд.
    /// </summary>
    /// <param name="value">Обработчик события</param>
    public void SubscribeAddToSlideClicked(EventHandler value)
    {
        CompositionAddToSlide += value;
    }

    /// <summary>
    /// Событие вывода фигуры на слайд.
    /// </summary>
    /// <param name="value">Обработчик события</param>
    public void UnsubscribeAddToSlideClicked(EventHandler value)
    {
        CompositionAddToSlide -= value;
    }

    #endregion

    #region "private EventHandler CompositionCut"

    /// <summary>
    /// Событие вырезания элемента
    /// </summary>
    private event EventHandler CompositionCut;

    /// <summary>
    /// Событие вырезания элемента
    /// </summary>
    /// <param name="value">Обработчик события</param>
    public void SubscribeCutShapeClicked(EventHandler value)
    {
        CompositionCut += value;
    }

    /// <summary>
    /// Событие вырезания элемента
    /// </summary>
    /// <param name="value">Обработчик события</param>
    public void UnsubscribeCutShapeClicked(EventHandler value)
    {
        CompositionCut -= value;
    }

    #endregion

    #region "private EventHandler CompositionCopy"

    /// <summary>
    /// Событие копирования элемента
    /// </summary>
    private event EventHandler CompositionCopy;

    /// <summary>
    /// Событие копирования элемента
    /// </summary>
    /// <param name="value">Обработчик события</param>
    public void SubscribeCopyShapeClicked(EventHandler value)
    {
        CompositionCopy += value;
    }

    /// <summary>
    /// Событие копирования элемента
    /// </summary>
    /// <param name="value">Обработчик события</param>
    public void UnsubscribeCopyShapeClicked(EventHandler value)
    {
        CompositionCopy -= value;
    }

    #endregion

    #region "private EventHandler CompositionPaste"

    /// <summary>
    /// Событие вставки элемента
    /// </summary>
    private event EventHandler CompositionPaste;

    /// <summary>
    /// Событие вставки элемента
    /// </summary>
    /// <param name="value">Обработчик события</param>
    public void SubscribePasteShapeClicked(EventHandler value)
    {
        CompositionPaste += value;
    }

    /// <summary>
    /// Событие вставки элемента
    /// </summary>
    /// <param name="value">Обработчик события</param>
    public void UnsubscribePasteShapeClicked(EventHandler value)
    {
        CompositionPaste -= value;
    }

    #endregion

    #region "private EventHandler CompositionRename"

    /// <summary>
    /// Событие переименования элемента
    /// </summary>
    private event EventHandler CompositionRename;

    /// <summary>
    /// Событие переименования элемента
    /// </summary>
    /// <param name="value">Обработчик события</param>
    public void SubscribeRenameShapeClicked(EventHandler value)
    {
        CompositionRename += value;
    }

    /// <summary>
    /// Событие переименования элемента
    /// </summary>
    /// <param name="value">Обработчик события</param>
    public void UnsubscribeRenameShapeClicked(EventHandler value)
    {
        CompositionRename -= value;
    }

    #endregion

    #region "private EventHandler CompositionRemove"

    /// <summary>
    /// Событие удаления элемента
    /// </summary>
    private event EventHandler CompositionRemove;

    /// <summary>
    /// Событие удаления элемента
    /// </summary>
    /// <param name="value">Обработчик события</param>
    public void SubscribeRemoveShapeClicked(EventHandler value)
    {
        CompositionRemove += value;
    }

    /// <summary>
    /// Событие удаления элемента
    /// </summary>
    /// <param name="value">Обработчик события</param>
    public void UnsubscribeRemoveShapeClicked(EventHandler value)
    {
        CompositionRemove -= value;
    }

    #endregion

    #region "private EventHandler CompositionSettings"

    /// <summary>
    /// Событие настроек элемента
    /// </summary>
    private event EventHandler CompositionSettings;

    /// <summary>
    /// Событие настроек элемента
    /// </summary>
    /// <param name="value">Обработчик события</param>
    public void SubscribeShapeSettingsClicked(EventHandler value)
    {
        CompositionSettings += value;
    }

    /// <summary>
    /// Событие настроек элемента
    /// </summary>
    /// <param name="value">Обработчик события</param>
    public void UnsubscribeShapeSettingsClicked(EventHandler value)
    {
        CompositionSettings -= value;
    }

    #endregion
    /// <summary>
    /// Возвращает фигуру, для которой открыто меню.
    /// </summary>
    /// <returns>Выбранная фигура.</returns>
    public TrialShapeControl GetSelectedShape()
    {
        // This returns the shape from the last ShowAt call, and null before the first one. The
        // value is not cleared when the menu closes.
        return _selectedItem;
    }

    /// <summary>
    /// Задаёт фигуру, для которой открыто меню.
    /// </summary>
    /// <param name="value">Выбранная фигура.</param>
    private void SetSelectedItem(TrialShapeControl value)
    {
        _selectedItem = value;
    }

    #endregion"Event Accsessor"

    #region "IDisposable implementation methods"

    /// <summary>
    /// Освобождает управляемые ресурсы.
    /// </summary>
    public void Dispose()
    {
        // The menu is released at most once; repeat calls do nothing. After Dispose, ShowAt would
        // dereference a null _contextMenu.
        if (_contextMenu != null)
        {
            _contextMenu.Dispose();
            _contextMenu = null;
        }
    }
    #endregion

    #region "public methods"

    /// <summary>
    /// Отображает меню для фигуры в указанной точке.
    /// </summary>
    /// <param name="selectedItem">Выбранная фигура.</param>
    /// <param name="point">Точка отображения меню.</param>
    public void ShowAt(TrialShapeControl selectedItem, Point point)
    {
        // The shape is stored first so that listeners raised below, and click handlers later, can
        // read it through GetSelectedShape.
        SetSelectedItem(selectedItem);

        // selectedItem must not be null and must return a shape. This method has no null check, so
        // a null throws NullReferenceException after the selection has already been stored.
        IShape shape = selectedItem.GetShape();

        // For a read-only shape the && short-circuits, so the Add listeners are never raised and
        // cannot turn the item back on.
        _menuItemAdd.Enabled = !shape.IsReadOnly && !RaiseAddShapeCancelling();
        // Add shapes is hidden, not only disabled, when vetoed. For a read-only shape the &&
        // short-circuits, so AddShapes listeners are not raised at all.
        bool showAddShapes = !shape.IsReadOnly && !RaiseAddShapesCancelling();
        _menuItemAddShapes.Visible = showAddShapes;
        _menuItemAddShapes.Enabled = showAddShapes;
        _menuItemUpdateShape.Enabled = !shape.IsReadOnly && !RaiseUpdateShapeCancelling();
        // Add to slide and Copy ignore IsReadOnly. Only their listeners can disable them, so they
        // stay usable on read-only shapes.
        _menuItemAddToSlide.Enabled = !RaiseAddToSlideCancelling();
        _menuItemCut.Enabled = !shape.IsReadOnly && !RaiseCutShapeCancelling();

        // The item is hidden rather than greyed out when the shape is read-only or a Paste
        // listener cancels. Unlike most items, its Visible is tied to the same flag as Enabled.
        bool showPaste = !shape.IsReadOnly && !RaisePasteShapeCancelling();
        _menuItemPaste.Visible = showPaste;
        // Paste has two separate vetoes. The Paste listeners decide whether the item shows at all,
        // and the PasteTarget listeners decide only whether a visible item is enabled. PasteTarget
        // listeners are only asked when the item is visible, because the && short-circuits.
        _menuItemPaste.Enabled = showPaste && !RaisePasteTargetCancelling();

        _menuItemCopy.Enabled = !RaiseCopyShapeCancelling();
        // Rename and Remove have no cancelling event. Read-only is the only rule that disables
        // them.
        _menuItemRenameShape.Enabled = !shape.IsReadOnly;
        _menuItemRemove.Enabled = !shape.IsReadOnly;

        // Every item's Enabled and Visible state is set above, before the menu is shown. So
        // listeners can veto items through the cancelling events, and the menu never opens with a
        // stale state left over from a previous shape.
        _contextMenu.Show(_compositionControl, point);
    }

    #endregion

    #region "private methods"

    /// <summary>
    /// Запрашивает отмену пункта 'Добавить фигуру'.
    /// </summary>
    /// <returns>true, если пункт нужно отключить.</returns>
    protected bool RaiseAddShapeCancelling()
    {
        // With no subscribers the result stays false, so the item is not vetoed by default. All
        // the cancelling raisers below follow the same pattern.
        bool result = false;

        if (Add != null)
        {
            // The args start uncancelled. Each subscriber sees the Cancel value left by the
            // previous one, so in a multicast chain the last handler's value wins. An earlier true
            // can be reset to false.
            var e = new CancelEventArgs(result);
            Add(this, e);
            result = e.Cancel;
        }

        return result;
    }

    /// <summary>
    /// Запрашивает отмену пункта 'Добавить фигуры'.
    /// </summary>
    /// <returns>true, если пункт нужно отключить.</returns>
    protected bool RaiseAddShapesCancelling()
    {
        bool result = false;

        if (AddShapes != null)
        {
            var e = new CancelEventArgs(result);
            AddShapes(this, e);
            result = e.Cancel;
        }

        return result;
    }

    /// <summary>
    /// Запрашивает отмену пункта 'Обновить фигуру'.
    /// </summary>
    /// <returns>true, если пункт нужно отключить.</returns>
    protected bool RaiseUpdateShapeCancelling()
    {
        bool result = false;

        if (UpdateShape != null)
        {
            var e = new CancelEventArgs(result);
            UpdateShape(this, e);
            result = e.Cancel;
        }

        return result;
    }

    /// <summary>
    /// Запрашивает отмену пункта 'Копировать фигуру'.
    /// </summary>
    /// <returns>true, если пункт нужно отключить.</returns>
    protected bool RaiseCopyShapeCancelling()
    {
        bool result = false;

        if (Copy != null)
        {
            var e = new CancelEventArgs(result);
            Copy(this, e);
            result = e.Cancel;
        }

        return result;
    }

    /// <summary>
    /// Запрашивает отмену пункта 'Вывести на слайд'.
    /// </summary>
    /// <returns>true, если пункт нужно отключить.</returns>
    protected bool RaiseAddToSlideCancelling()
    {
        bool result = false;

        if (AddToSlide != null)
        {
            var e = new CancelEventArgs(result);
            AddToSlide(this, e);
            result = e.Cancel;
        }

        return result;
    }

    /// <summary>
    /// Запрашивает отмену пункта 'Вырезать фигуру'.
    /// </summary>
    /// <returns>true, если пункт нужно отключить.</returns>
    protected bool RaiseCutShapeCancelling()
    {
        bool result = false;

        if (Cut != null)
        {
            var e = new CancelEventArgs(result);
            Cut(this, e);
            result = e.Cancel;
        }

        return result;
    }

    /// <summary>
    /// Запрашивает скрытие пункта 'Вставить фигуру'.
    /// </summary>
    /// <returns>true, если пункт нужно скрыть.</returns>
    protected bool RaisePasteShapeCancelling()
    {
        bool result = false;

        if (Paste != null)
        {
            var e = new CancelEventArgs(result);
            Paste(this, e);
            result = e.Cancel;
        }

        return result;
    }

    /// <summary>
    /// Запрашивает отмену вставки в выбранное место.
    /// </summary>
    /// <returns>true, если пункт нужно отключить.</returns>
    protected bool RaisePasteTargetCancelling()
    {
        bool result = false;

        if (PasteTarget != null)
        {
            // A false result here leaves an already visible Paste item enabled. This event is only
            // raised from ShowAt when Paste is shown.
            var e = new CancelEventArgs(result);
            PasteTarget(this, e);
            result = e.Cancel;
        }

        return result;
    }

    /// <summary>
    /// Вызывает событие выбора пункта 'Добавить фигуру'.
    /// </summary>
    protected void RaiseAddShapeClicked()
    {

        // Clicks carry no data; listeners read the target with GetSelectedShape. Nothing happens
        // when there are no subscribers. The same applies to all click raisers below.
        if (CompositionAdd != null)
        {
            CompositionAdd(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Вызывает событие выбора пункта 'Добавить фигуры'.
    /// </summary>
    protected void RaiseAddShapesClicked()
    {

        if (CompositionAddShapes != null)
        {
            CompositionAddShapes(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Вызывает событие выбора пункта 'Обновить фигуру'.
    /// </summary>
    protected void RaiseUpdateShapeClicked()
    {

        if (CompositionUpdateShape != null)
        {
            CompositionUpdateShape(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Вызывает событие выбора пункта 'Вывести на слайд'.
    /// </summary>
    protected void RaiseAddToSlideClicked()
    {

        if (CompositionAddToSlide != null)
        {
            CompositionAddToSlide(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Вызывает событие выбора пункта 'Вырезать фигуру'.
    /// </summary>
    protected void RaiseCutShapeClicked()
    {

        if (CompositionCut != null)
        {
            CompositionCut(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Вызывает событие выбора пункта 'Копировать фигуру'.
    /// </summary>
    protected void RaiseCopyShapeClicked()
    {

        if (CompositionCopy != null)
        {
            CompositionCopy(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Вызывает событие выбора пункта 'Вставить фигуру'.
    /// </summary>
    protected void RaisePasteShapeClicked()
    {

        if (CompositionPaste != null)
        {
            CompositionPaste(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Вызывает событие выбора пункта 'Переименовать фигуру'.
    /// </summary>
    protected void RaiseRenameShapeClicked()
    {

        if (CompositionRename != null)
        {
            CompositionRename(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Вызывает событие выбора пункта 'Удалить фигуру'.
    /// </summary>
    protected void RaiseRemoveShapeClicked()
    {

        if (CompositionRemove != null)
        {
            CompositionRemove(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Вызывает событие выбора пункта 'Параметры'.
    /// </summary>
    protected void RaiseShapeSettingsClicked()
    {

        if (CompositionSettings != null)
        {
            CompositionSettings(this, EventArgs.Empty);
        }
    }

    #endregion
}
