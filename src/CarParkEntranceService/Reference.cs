namespace ObviTix.CarParkEntranceService {
    
    
}
