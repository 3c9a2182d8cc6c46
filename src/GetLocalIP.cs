/*
 * Puts this machine's first IPv4 address, found by a DNS lookup of its own host name, into a text
 * or input field, or "Not Connected!" when no network is available.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;

public class GetLocalIP : MonoBehaviour
{
    public InputField IPText;
    public Text IPRawText;

    public void SetLocalIPText()
    {
        IPRawText.text = GetLocalIPAddress();
    }

    public void SetLocalIPBox()
    {
        IPText.text = GetLocalIPAddress();
    }

    private string GetLocalIPAddress()
    {
        if (!NetworkInterface.GetIsNetworkAvailable())
        {
            return "Not Connected!";
        }
        IPHostEntry host = Dns.GetHostEntry(Dns.GetHostName());
        foreach (IPAddress ip in host.AddressList)
        {
            // InterNetwork means IPv4, so IPv6 entries are skipped and the first IPv4 address in
            // DNS order wins.
            if (ip.AddressFamily == AddressFamily.InterNetwork)
            {
                return ip.ToString();
            }
        }
        // Neither setter catches this, so a host with only IPv6 addresses leaves the field
        // unchanged.
        throw new Exception("Local IP Address Not Found!");
    }
}
