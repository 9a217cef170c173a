/*
 * Runs an in-world ordering screen for six workshop items. Interacting within 1.25 units of the
 * screen point hands the view to a dedicated camera and enables the canvas buttons, which add or
 * remove units in a cart. Purchase charges the wallet for the cart total, passes each nonzero
 * quantity to the workbench as stock and empties the cart. Refresh redraws the labels after each
 * change and whenever the wallet raises Changed, and Close or OnDisable return control to the
 * player camera and HUD.
 */
namespace IxriNo.Prototype.Delivery;

using IxriNo.Prototype.Clients;
using IxriNo.Prototype.Crafting;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public sealed class ComputerTerminal : MonoBehaviour, IPlayerInteractable
{
    /// <summary>Cost of one unit of each workshop item, in WorkshopItem order.</summary>
    public static readonly int[] Prices = { 2, 4, 3, 4, 6, 5 };
    /// <summary>
    /// Units ordered per item, indexed like Prices; Add caps each entry at 99.
    /// </summary>
    readonly int[] cart = new int[6];

    [SerializeField] FirstPersonController player;
    [SerializeField] ClientSession client;
    [SerializeField] Workbench workbench;
    [SerializeField] CreditWallet wallet;
    [SerializeField] Camera screenCamera;
    [SerializeField] Transform screenPoint;
    [SerializeField] InteractionHighlight highlight;
    [SerializeField] Canvas canvas;
    [SerializeField] CanvasGroup controls;
    [SerializeField] GraphicRaycaster raycaster;
    [SerializeField] GameObject playerHud;
    [SerializeField] Button[] addButtons;
    [SerializeField] Button[] removeButtons;
    [SerializeField] Button checkout;
    [SerializeField] Button close;
    [SerializeField] TMP_Text balanceLabel;
    [SerializeField] TMP_Text totalLabel;
    [SerializeField] TMP_Text messageLabel;
    [SerializeField] TMP_Text[] cartLabels;

    public bool IsOpen { get; private set; }
    /// <summary>
    /// HUD visibility captured in Open, so Close and OnDisable restore the earlier state rather
    /// than forcing the HUD on.
    /// </summary>
    bool hudWasActive;

    /// <summary>
    /// Recomputed on every read; for example, two of item 0 and one of item 4 give 2*2 + 1*6 = 10
    /// credits.
    /// </summary>
    public int Total
    {
        get
        {
            var total = 0;
            for (var i = 0; i < 6; i++) total += cart[i] * Prices[i];
            return total;
        }
    }

    public int Quantity(int index) => cart[index];
    public InteractionHighlight Highlight => highlight;
    public string InteractionHint => "E — заказать материалы";

    public bool CanInteract(FirstPersonController actor)
    {
        // Distance is measured from the player's view camera. An already open terminal or any
        // other modal view blocks interaction.
        return !IsOpen && !actor.IsInModalView &&
               Vector3.Distance(actor.ViewCamera.transform.position, screenPoint.position) < 1.25f;
    }

    public bool Interact(FirstPersonController actor)
    {
        if (!CanInteract(actor)) return false;
        Open();
        return true;
    }

    /// <summary>
    /// Subscribing here and unsubscribing in OnDisable means the wallet can redraw the labels only
    /// while the terminal is enabled.
    /// </summary>
    void OnEnable()
    {
        if (wallet) wallet.Changed += Refresh;
    }

    void Start()
    {
        for (var i = 0; i < 6; i++)
        {
            // Copies the loop variable so each lambda captures its own index rather than the final
            // value of i.
            var index = i;
            addButtons[i].onClick.AddListener(() => Add(index));
            removeButtons[i].onClick.AddListener(() => Remove(index));
        }
        checkout.onClick.AddListener(() => Purchase());
        close.onClick.AddListener(Close);
        // Controls start disabled, with the canvas bound to the player camera, until Open.
        SetControls(false);
        Refresh();
    }

    void Open()
    {
        IsOpen = true;
        player.SetModalView(true);
        player.ViewCamera.enabled = false;
        screenCamera.enabled = true;
        hudWasActive = playerHud.activeSelf;
        playerHud.SetActive(false);
        SetControls(true);
        messageLabel.text = "Выберите материалы для доставки";
        EventSystem.current?.SetSelectedGameObject(null);
        Refresh();
    }

    void SetControls(bool value)
    {
        controls.interactable = value;
        controls.blocksRaycasts = value;
        raycaster.enabled = value;
        // The canvas uses the screen camera while open and the player camera while closed.
        canvas.worldCamera = value ? screenCamera : player.ViewCamera;
    }

    public void Close()
    {
        if (!IsOpen) return;
        IsOpen = false;
        SetControls(false);
        screenCamera.enabled = false;
        player.ViewCamera.enabled = true;
        playerHud.SetActive(hudWasActive);
        player.SetModalView(false);
        EventSystem.current?.SetSelectedGameObject(null);
    }

    void Update()
    {
        if (!IsOpen) return;
        // When the session ends, Close restores the player view, but modal view is switched back
        // on at once, so the player stays in modal view after the terminal shuts.
        if (client.State is ClientState.GameOver or ClientState.Complete)
        {
            Close();
            player.SetModalView(true);
            return;
        }
        // Either Escape or E closes the terminal, but only once the player reports
        // ModalInputReady.
        if (Keyboard.current is not null && player.ModalInputReady &&
            (Keyboard.current.escapeKey.wasPressedThisFrame || Keyboard.current.eKey.wasPressedThisFrame))
            Close();
    }

    public bool Add(int index)
    {
        // Rejects input while closed, indexes outside 0–5, and quantities already at 99.
        if (!IsOpen || index is < 0 or >= 6 || cart[index] >= 99) return false;
        cart[index]++;
        messageLabel.text = string.Empty;
        Refresh();
        return true;
    }

    public bool Remove(int index)
    {
        if (!IsOpen || index is < 0 or >= 6 || cart[index] == 0) return false;
        cart[index]--;
        messageLabel.text = string.Empty;
        Refresh();
        return true;
    }

    public bool Purchase()
    {
        // The balance is compared here to show a message; TrySpend's result is still honoured
        // below.
        if (!IsOpen || Total == 0) return false;
        if (Total > wallet.Balance)
        {
            messageLabel.text = "Недостаточно кредитов";
            return false;
        }
        var order = (int[])cart.Clone();
        // A failed TrySpend returns before the loop, leaving the cart untouched.
        if (!wallet.TrySpend(Total)) return false;
        // Example: cart {1,0,0,0,0,2} costs 2 + 10 = 12 credits and sends 1 of item 0 and 2 of
        // item 5 to the workbench.
        for (var i = 0; i < 6; i++)
        {
            if (order[i] > 0) workbench.AddStock((WorkshopItem)i, order[i]);
            cart[i] = 0;
        }
        messageLabel.text = "Доставлено в контейнеры рабочего стола";
        Refresh();
        return true;
    }

    /// <summary>
    /// Also runs from the wallet's Changed event while the terminal is closed, so the labels are
    /// current when it opens.
    /// </summary>
    void Refresh()
    {
        if (!balanceLabel) return;
        balanceLabel.text = "КРЕДИТЫ  " + wallet.Balance;
        for (var i = 0; i < 6; i++)
        {
            cartLabels[i].text = cart[i] == 0
                ? string.Empty
                : WorkbenchRecipes.Names[i] + "  x" + cart[i] + "\n" + (cart[i] * Prices[i]) + " кр.";
            // Remove buttons show only for items already in the cart.
            removeButtons[i].gameObject.SetActive(cart[i] > 0);
        }
        totalLabel.text = "ИТОГО  " + Total + " кр.";
        // Checkout is disabled for an empty cart or one the balance cannot cover, and the button
        // caption changes when the total is too high.
        checkout.interactable = Total > 0 && Total <= wallet.Balance;
        checkout.GetComponentInChildren<TMP_Text>().text =
            Total > wallet.Balance ? "Не хватает кредитов" : "Заказать";
    }

    void OnDisable()
    {
        if (wallet) wallet.Changed -= Refresh;
        // Unsubscribes before the open check, so the handler is removed even when closed. The rest
        // mirrors Close, with null checks because the referenced objects may already be destroyed
        // during teardown.
        if (!IsOpen) return;
        IsOpen = false;
        if (screenCamera) screenCamera.enabled = false;
        if (player)
        {
            if (player.ViewCamera) player.ViewCamera.enabled = true;
            player.SetModalView(false);
        }
        if (playerHud) playerHud.SetActive(hudWasActive);
    }
}
