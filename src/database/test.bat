@netsh wlan show networks mode=bssid
