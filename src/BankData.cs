/*
 * Data record of how many coins are held in the bank.
 */
using UnityEngine;

[SerializeField]
public class BankData
{
    public int coinsInBank;
}
