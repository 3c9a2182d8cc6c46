/*
 * Relays menu actions to the CustomNetworkManager found by tag in Awake. It checks the typed
 * address before joining, starts or stops hosting, and on login stores the username and chosen
 * colour. It also shows the error panel, which the network manager calls into as well, and a
 * lockout panel once a join or host begins.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Text.RegularExpressions;



public class EventForwarder : MonoBehaviour
{


    public Text ipAddressInputField;
    public Text usernameInputField;

    public GameObject usernamePanel;
    public GameObject errorPanel;
    public GameObject lockoutPanel;

    CustomNetworkManager cnm;
    Color _playerColor = Color.white;

    void Awake()
    {

        // An object tagged NetworkManager that carries CustomNetworkManager must exist when this
        // wakes.
        GameObject go = GameObject.FindGameObjectWithTag("NetworkManager");
        cnm = go.GetComponent<CustomNetworkManager>();


    }

    public void ShowLockout()
    {
        lockoutPanel.SetActive(true);
    }

    public void JoinGameButton()
    {

        //verify something has been entered
        /* Match pattern against the whole string */
        if (Regex.IsMatch(ipAddressInputField.text, @"^[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}$") || ipAddressInputField.text.ToUpper() == "LOCALHOST")
        {

            //lockout input
            ShowLockout();

            // This branch is reached only for four dot-separated groups of one to three digits, or
            // for "localhost" in any letter case.
            cnm.SetIP(ipAddressInputField.text);
            cnm.JoinGameButton();
        }
        else
        {
            CreateErrorPanel("Invalid IP Address");
        }

    }

    public void UpdateIP(string ip)
    {
        cnm.SetIP(ip);
    }

    public void StartHostButton()
    {
        cnm.StartHostButton();
        //lockout input
        ShowLockout();

    }

    public void StopHostButton()
    {
        cnm.StopHostButton();
    }

    public void CreateErrorPanel(string error)
    {
        errorPanel.SetActive(true);
        // The error panel needs a child named ErrorReason that holds a Text component.
        errorPanel.transform.Find("ErrorReason").GetComponent<Text>().text = error;
    }

    public void DismissErrorPanel()
    {
        errorPanel.SetActive(false);
    }

    public void ReadPlayerColor(Color c)
    {
        _playerColor = c;
    }


    public void LoginUser()
    {
        //verify something has typed
        usernameInputField.text.Trim();
        // Empty and whitespace-only names are rejected, and an accepted name is stored as typed.
        if (!string.IsNullOrEmpty(usernameInputField.text) && usernameInputField.text.Trim().Length != 0)
        {


            //set username
            cnm.SetUserName(usernameInputField.text);
            // The colour comes from the last ReadPlayerColor call, or white if none was made.
            cnm.SetUserColor(_playerColor);

            //hide panel
            usernamePanel.SetActive(false);
        }
    }

    public void DisplayLoginUser()
    {
        usernamePanel.SetActive(true);
    }

    public void LogOut()
    {
        cnm.LogOut();
    }
}
