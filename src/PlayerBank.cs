/*
 * Lets the player move coins between their purse and a bank balance, and saves that balance.
 * OnInteract builds a modal window whose options depend on both balances. Each option opens a
 * quantity selector, and its confirm action moves the chosen amount. RecordData and ApplyData
 * carry coinsInBank through the save system in a BankData object.
 */
using UnityEngine;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using System.Collections.Generic;
using UnityEngine.Events;

public class PlayerBank : Saver, IUsable
{
    [SerializeField] private int coinsInBank;

    #region Bank minigame

    private BankData b_data = new BankData();

    public void OnInteract()
    {
        var text = DialogueManager.GetLocalizedText("Bank_Prompt_Text");
        text = text.Replace("{coinAmount}", coinsInBank.ToString());

        UnityEvent deposit = new UnityEvent();
        UnityEvent withdraw = new UnityEvent();
        UnityEvent cancel = new UnityEvent();

        deposit.AddListener(() => DepositCoins());
        withdraw.AddListener(() => WithdrawCoins());

        var confirmActions = new List<UnityEvent>();
        var buttonTexts = new List<string>();

        // Deposit is offered only when the player holds coins and withdraw only when the bank
        // does, with cancel always last. IsInteractable checks the same two balances, so an
        // interactable bank offers at least one transfer.
        if(GameManager.Instance.PlayerInventory.CoinAmount > 0)
        {
            confirmActions.Add(deposit);
            buttonTexts.Add(DialogueManager.GetLocalizedText("Deposit_Text"));
        }

        if (coinsInBank > 0)
        {
            confirmActions.Add(withdraw);
            buttonTexts.Add(DialogueManager.GetLocalizedText("Withdraw_Text"));
        }

        confirmActions.Add(cancel);
        buttonTexts.Add(DialogueManager.GetLocalizedText("Cancel_Text"));

        UIManager.Instance.ShowModalWindow(ModalWindow.Layout.Vertical,
            "", null,
            text, confirmActions.ToArray(), buttonTexts.ToArray(), true);
    }

    public bool IsInteractable()
    {
        return coinsInBank > 0 || GameManager.Instance.PlayerInventory.CoinAmount > 0;
    }

    private void DepositCoins()
    {
        UnityEvent onChoose = new UnityEvent();

        onChoose.AddListener(() =>
        {
            int confirmed = UIManager.Instance.CurrentQuantitySelector.CurrentQuantity;
            // The bank gains the confirmed amount and its negative goes to the purse: 30 banked
            // and 25 confirmed give 55 banked and -25 for the player.
            coinsInBank += confirmed;
            GameManager.Instance.PlayerInventory.SimpleChangeCoinAmount(-confirmed);
        });

        var text = DialogueManager.GetLocalizedText("Bank_Interaction_Text");
        // Placeholders are filled when the window opens, so the balances shown are those before
        // the transfer.
        text = text.Replace("{bankAction}", DialogueManager.GetLocalizedText("Deposit_Text").ToLower())
            .Replace("{coinAmountPlayer}", GameManager.Instance.PlayerInventory.CoinAmount.ToString())
            .Replace("{coinAmountBank}", coinsInBank.ToString());

        UIManager.Instance.SimpleQuantitySelector.ShowWindow(text,
             GameManager.Instance.PlayerInventory.CoinAmount,
             1,
             onChoose);
    }

    private void WithdrawCoins()
    {
        UnityEvent onChoose = new UnityEvent();

        onChoose.AddListener(() =>
        {
            int confirmed = UIManager.Instance.CurrentQuantitySelector.CurrentQuantity;
            // Withdrawal mirrors deposit: the bank loses the confirmed amount and the purse is
            // given it.
            coinsInBank -= confirmed;
            GameManager.Instance.PlayerInventory.SimpleChangeCoinAmount(confirmed);
        });

        var text = DialogueManager.GetLocalizedText("Bank_Interaction_Text");
        text = text.Replace("{bankAction}", DialogueManager.GetLocalizedText("Withdraw_Text").ToLower())
            .Replace("{coinAmountPlayer}", GameManager.Instance.PlayerInventory.CoinAmount.ToString())
            .Replace("{coinAmountBank}", coinsInBank.ToString());

        UIManager.Instance.SimpleQuantitySelector.ShowWindow(text,
             coinsInBank,
             1,
             onChoose);
    }

    #endregion

    #region Saving

    public override string RecordData()
    {
        // The current balance is copied into b_data just before serializing.
        b_data.coinsInBank = coinsInBank;

        return SaveSystem.Serialize(b_data);
    }

    public override void ApplyData(string s)
    {
        // b_data is passed as the existing object, and a null result leaves the current balance
        // untouched.
        var data = SaveSystem.Deserialize<BankData>(s, b_data);

        if (data == null)
            return;

        b_data = data;

        coinsInBank = b_data.coinsInBank;
    }

    public void OnConfirm(ItemObject withItem = null)
    {
        
    }

    public void OnCancel()
    {

    }
    #endregion
}
